/*
 * Builds a floating window element with a title bar (title label plus close button) and a resize
 * handle, positioned absolutely so its position is set through style.left and style.top. A
 * left-button press on the title bar or the handle records the pointer position and the window's
 * starting position or size, then captures the pointer so later move and up events keep reaching
 * that element. Each move event recomputes the position or size from those stored start values. On
 * release the pointer is freed and LimitToGameScreen pulls the window back inside the screen.
 * Show, Hide and Toggle change the visible flag and the draw order among siblings, and Escape
 * hides the window only while it is closable.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace UI.Controls
{
    [UxmlElement]
    public partial class DraggableWindow : VisualElement
    {
        /// <summary>
        /// Child elements created in InitializeComponent; the constructor builds them before
        /// RegisterCallbacks attaches handlers to them.
        /// </summary>
        private VisualElement titleBar;
        private Label titleLabel;
        private Button closeButton;
        private VisualElement resizeHandle;
        
        /// <summary>
        /// Captured on pointer down; every move recomputes from these, so the result depends only
        /// on where the pointer is now, not on how many move events arrived.
        /// </summary>
        private Vector2 dragStartPosition;
        private Vector2 windowStartPosition;
        private Vector2 resizeStartPosition;
        private Vector2 windowStartSize;
        
        /// <summary>
        /// Set only by a left-button press and cleared by the matching release; the move handlers
        /// do nothing while these are false.
        /// </summary>
        private bool isDragging = false;
        private bool isResizing = false;
        
        /// <summary>
        /// Reads and writes the label text directly; the label exists from the constructor on, so
        /// this is usable right after construction.
        /// </summary>
        public string Title 
        { 
            get => titleLabel.text;
            set => titleLabel.text = value;
        }
        private bool isResizable = true;
        /// <summary>
        /// The setter applies the change at once by adding or removing the "resizable" USS class.
        /// </summary>
        public bool IsResizable 
        { 
            get => isResizable;
            set
            {
                isResizable = value;
                UpdateResizability();
            }
        }
        
        /// <summary>
        /// Defaults to true; SetClosable changes it, and OnInputKeyDown reads it to decide whether
        /// Escape may hide the window.
        /// </summary>
        private bool isClosable = true;

        public DraggableWindow()
        {
            AddToClassList("window");
            
            // InitializeComponent has to run before RegisterCallbacks, because the callbacks are
            // attached to titleBar, resizeHandle and closeButton.
            InitializeComponent();
            RegisterCallbacks();

            StyleSheet styleSheet = Resources.Load<StyleSheet>("StyleSheets/Window");
            styleSheets.Add(styleSheet);
            // Applies the class for the default isResizable value, since the property setter has
            // not run yet.
            UpdateResizability();
            
            // Make this visual element focusable
            focusable = true;
        }
        
        private void UpdateResizability()
        {
            if (isResizable)
            {
                AddToClassList("resizable");
            }
            else
            {
                RemoveFromClassList("resizable");
            }
        }
        
        /// <summary>
        /// The resize handle is added after the title bar, and any content that callers add later
        /// goes after both; the window starts at 50,50.
        /// </summary>
        private void InitializeComponent()
        {
            titleBar = new VisualElement { name = "window-titlebar" };
            titleBar.AddToClassList("window-titlebar");
            
            titleLabel = new Label("Window Title") { name = "window-title" };
            titleLabel.AddToClassList("window-title-text");
            
            closeButton = new Button { name = "window-close-button" };
            closeButton.text = "×";
            closeButton.AddToClassList("window-close-button");
            
            titleBar.Add(titleLabel);
            titleBar.Add(closeButton);
            
            resizeHandle = new VisualElement { name = "window-resize-handle" };
            resizeHandle.AddToClassList("window-resize-handle");
            
            Add(titleBar);
            Add(resizeHandle);
            
            style.position = Position.Absolute;
            style.left = 50;
            style.top = 50;
        }
        
        /// <summary>
        /// Key events are taken in the trickle-down phase, so the window sees Escape before a
        /// focused child such as a text field handles it.
        /// </summary>
        private void RegisterCallbacks()
        {
            // Register for keyboard events on this visual element
            RegisterCallback<KeyDownEvent>(OnInputKeyDown, TrickleDown.TrickleDown);
            
            // Dragging via title bar
            titleBar.RegisterCallback<PointerDownEvent>(OnTitleBarPointerDown);
            // Move and up events keep arriving here even when the pointer leaves the title bar,
            // because the down handler captures the pointer.
            titleBar.RegisterCallback<PointerMoveEvent>(OnTitleBarPointerMove);
            titleBar.RegisterCallback<PointerUpEvent>(OnTitleBarPointerUp);
            
            // Resizing via resize handle
            resizeHandle.RegisterCallback<PointerDownEvent>(OnResizeHandlePointerDown);
            resizeHandle.RegisterCallback<PointerMoveEvent>(OnResizeHandlePointerMove);
            resizeHandle.RegisterCallback<PointerUpEvent>(OnResizeHandlePointerUp);

            // Close button
            closeButton.clicked += OnCloseButtonClicked;
            
            // Cleanup
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }
        
        /// <summary>
        /// Removes the same handlers that RegisterCallbacks added; the null checks guard the child
        /// fields.
        /// </summary>
        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            // Unregister callbacks
            UnregisterCallback<KeyDownEvent>(OnInputKeyDown, TrickleDown.TrickleDown);
            
            if (titleBar != null)
            {
                titleBar.UnregisterCallback<PointerDownEvent>(OnTitleBarPointerDown);
                titleBar.UnregisterCallback<PointerMoveEvent>(OnTitleBarPointerMove);
                titleBar.UnregisterCallback<PointerUpEvent>(OnTitleBarPointerUp);
            }
            
            if (resizeHandle != null)
            {
                resizeHandle.UnregisterCallback<PointerDownEvent>(OnResizeHandlePointerDown);
                resizeHandle.UnregisterCallback<PointerMoveEvent>(OnResizeHandlePointerMove);
                resizeHandle.UnregisterCallback<PointerUpEvent>(OnResizeHandlePointerUp);
            }
            
            if (closeButton != null)
            {
                closeButton.clicked -= OnCloseButtonClicked;
            }
        }
        
        private void OnInputKeyDown(KeyDownEvent evt)
        {
            if (evt.keyCode == KeyCode.Escape && isClosable)
            {
                Hide();
            }
        }
        
        /// <summary>
        /// Example: a press at (100,40) with the window at left 50, top 50, then a move to
        /// (130,60), gives a delta of (30,20) and a new position of left 80, top 70.
        /// </summary>
        private void OnTitleBarPointerDown(PointerDownEvent evt)
        {
            if (evt.button == 0) // Left mouse button
            {
                isDragging = true;
                dragStartPosition = evt.position;
                windowStartPosition = new Vector2(resolvedStyle.left, resolvedStyle.top);
                titleBar.CapturePointer(evt.pointerId);
            }
        }
        
        private void OnTitleBarPointerMove(PointerMoveEvent evt)
        {
            if (isDragging)
            {
                // evt.position is a Vector3, so it is cast to Vector2 before subtracting.
                Vector2 delta = (Vector2)evt.position - dragStartPosition;
                style.left = windowStartPosition.x + delta.x;
                style.top = windowStartPosition.y + delta.y;
            }
        }
        
        private void OnTitleBarPointerUp(PointerUpEvent evt)
        {
            if (evt.button == 0 && isDragging)
            {
                isDragging = false;
                titleBar.ReleasePointer(evt.pointerId);
                // The clamp runs only on release, so during a drag the window can move partly off
                // screen.
                LimitToGameScreen();
            }
        }
        
        private void OnResizeHandlePointerDown(PointerDownEvent evt)
        {
            if (evt.button == 0)
            {
                isResizing = true;
                resizeStartPosition = evt.position;
                windowStartSize = new Vector2(resolvedStyle.width, resolvedStyle.height);
                resizeHandle.CapturePointer(evt.pointerId);
                // Keeps the press from bubbling up to the window and its ancestors.
                evt.StopPropagation();
            }
        }
        
        private void OnResizeHandlePointerMove(PointerMoveEvent evt)
        {
            if (isResizing)
            {
                Vector2 delta = (Vector2)evt.position - resizeStartPosition;
                // Size is floored at the resolved min-width and min-height. Example: from 300x200,
                // a delta of (-150,-20) with a min-width of 200 gives a width of 200 and a height
                // of 180.
                float newWidth = Mathf.Max(windowStartSize.x + delta.x, resolvedStyle.minWidth.value);
                float newHeight = Mathf.Max(windowStartSize.y + delta.y, resolvedStyle.minHeight.value);
                style.width = newWidth;
                style.height = newHeight;
                
                evt.StopPropagation();
            }
        }
        
        private void OnResizeHandlePointerUp(PointerUpEvent evt)
        {
            if (evt.button == 0 && isResizing)
            {
                isResizing = false;
                resizeHandle.ReleasePointer(evt.pointerId);
                
                evt.StopPropagation();
                LimitToGameScreen();
            }
        }
        
        /// <summary>
        /// Only hides the window; unlike Hide, it does not send the window to the back.
        /// </summary>
        private void OnCloseButtonClicked()
        {
            visible = false;
        }
        
        /// <summary>
        /// BringToFront makes it the last sibling so it draws on top, and Focus lets it receive
        /// Escape key events.
        /// </summary>
        public void Show()
        {
            visible = true;
            BringToFront();
            Focus();
            LimitToGameScreen();
        }

        public void Hide()
        {
            visible = false;
            SendToBack();
        }

        public void Toggle()
        {
            if (visible)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }
        
        public bool IsOpen()
        {
            return visible;
        }
        
        internal void SetClosable(bool isClosable)
        {
            this.isClosable = isClosable;
            // DisplayStyle.None removes the button from layout, not just from view.
            closeButton.style.display = isClosable ? DisplayStyle.Flex : DisplayStyle.None;
        }
        
        /// <summary>
        /// Clamps against Screen.width and Screen.height. Negative offsets become 0, offsets past
        /// an edge are pulled back by the window's size, and then the width or height is shrunk so
        /// the right or bottom edge fits. The last two checks read the inline style values, which
        /// this method may have just written, while resolvedStyle reflects the last layout pass.
        /// Example: on an 800-wide screen, left 600 with width 300 shrinks the width to 200.
        /// </summary>
        private void LimitToGameScreen()
        {
            float screenWidth = Screen.width;
            float screenHeight = Screen.height;
            if (resolvedStyle.left < 0)
            {
                style.left = 0;
            }
            
            if (resolvedStyle.top < 0)
            {
                style.top = 0;
            }
            
            if (resolvedStyle.left > screenWidth)
            {
                style.left = screenWidth - resolvedStyle.width;
            }

            if (resolvedStyle.top > screenHeight)
            {
                style.top = screenHeight - resolvedStyle.height;
            }
            
            if (style.left.value.value + resolvedStyle.width > screenWidth)
            {
                style.width = screenWidth - style.left.value.value;
            }
            
            if (style.top.value.value + resolvedStyle.height > screenHeight)
            {
                style.height = screenHeight - style.top.value.value;
            }
        }
    }
}
