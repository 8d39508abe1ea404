/*
 * Chat message contract: equality and hash members, a visibility check, text access, and binding
 * to a ChatSlotController that Init supplies along with a completion callback.
 */
using System;
using UnityEngine;

public interface IMessage : IEquatable<object>
{
	bool ShouldBeShown();
	CoreMessage GetMessage();
	void Init(GameObject slotContainer, ChatSlotController slotController, Action<IMessage> OnComplete);
	void UpdateCompleteLabel();
	void UpdateMessageString(string message);
	string GetMessageString();
	void Destroy();
	void ReleaseSlotController();
	ChatSlotController GetSlotController();
	void SetSlotController(ChatSlotController slot);
	int GetHashCode();
}
