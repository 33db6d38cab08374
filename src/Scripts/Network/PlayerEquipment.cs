using System;
using UnityEngine;

public class PlayerEquipment : MonoBehaviour
{
    public bool EquipItem(string attachmentSlot, ItemData item) => throw new NotImplementedException();
}
