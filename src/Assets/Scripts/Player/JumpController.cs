using System;
using UnityEngine;

public class JumpController : MonoBehaviour
{
    public float jumpForce = 8f;

    public float JumpVariation { get; set; }

    public bool IsGrounded => throw new NotImplementedException();

    public bool IsJumping => throw new NotImplementedException();

    public bool HasJumpedVeryRecently => throw new NotImplementedException();

    public void TryJump() => throw new NotImplementedException();

    public void TryCancelJump() => throw new NotImplementedException();

    public void SetWantsToJumpDown(bool wantsToJumpDown) => throw new NotImplementedException();
}
