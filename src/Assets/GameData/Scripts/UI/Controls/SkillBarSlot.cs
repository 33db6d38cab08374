/*
 * Builds a skill bar slot with two text labels, a hint label and a center hint label, styled by
 * the SkillBarSlot sheet.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace UI.Controls
{
    [UxmlElement]
    public partial class SkillBarSlot : VisualElement
    {
        private Label hintLabel;
        private Label centerHintLabel;

        public SkillBarSlot()
        {
            AddToClassList("skill-slot");
            InitializeComponent();
            StyleSheet styleSheet = Resources.Load<StyleSheet>("StyleSheets/SkillBarSlot");
            styleSheets.Add(styleSheet);
        }

        private void InitializeComponent()
        {
            hintLabel = new Label();
            hintLabel.AddToClassList("hint-label");
            Add(hintLabel);
            
            centerHintLabel = new Label();
            centerHintLabel.AddToClassList("center-hint-label");
            Add(centerHintLabel);
        }

        /// <summary>
        /// Both setters only replace label text; an empty string leaves that label blank.
        /// </summary>
        public void SetHint(string hint)
        {
            hintLabel.text = hint;
        }
        
        public void SetCenterHint(string hint)
        {
            centerHintLabel.text = hint;
        }
    }
}
