using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents the popup to display when an error occured
/// </summary>
public class MenuPopup_Error : MenuPopup
{
    /// <summary>
    /// Callback called when the user try again the action
    /// </summary>
    public Action RetryCallback;

    /// <summary>
    /// Callback called when the user does not want to try again
    /// </summary>
    public Action CancelCallback;

    /// <summary>
    /// Error message
    /// </summary>
    public Text ErrorTitle;

    /// <summary>
    /// Button to try again
    /// </summary>
    public Button RetryButton;

    /// <summary>
    /// Button to cancel
    /// </summary>
    public Button CancelButton;

    /// <summary>
    /// Stack of error
    /// </summary>
    public Stack<string> ErrorMessages = new Stack<string>();

    /// <summary>
    /// Stack of retry callback
    /// </summary>
    public Stack<Action> RetryCallbacks = new Stack<Action>();

    /// <summary>
    /// Stack of cancel callback
    /// </summary>
    public Stack<Action> CancelCallbacks = new Stack<Action>();

    /// <summary>
    /// Sets the error message and the callbacks
    /// </summary>
    /// <param name="error">Error message</param>
    /// <param name="retryCallback">Retry callback. If null button is not displayed</param>
    /// <param name="cancelCallback">Cancel callback. If null popup won't be closed</param>
    public void SetError(string error, Action retryCallback, Action cancelCallback)
    {
        // All three stacks are pushed together and popped together, so their tops always refer to
        // the same error.
        this.ErrorMessages.Push(error);
        if (retryCallback != null)
            this.RetryCallbacks.Push(retryCallback);
        else
            this.RetryCallbacks.Push(EmptyCallback);

        if (cancelCallback != null)
            this.CancelCallbacks.Push(cancelCallback);
        else
            this.CancelCallbacks.Push(EmptyCallback);

        this.ErrorTitle.text = "Error : " + error;
        this.RetryCallback = retryCallback;
        RetryButton.gameObject.SetActive(retryCallback != null);
        // A null cancel still lets the popup pop; the callback just isn't invoked.
        this.CancelCallback = cancelCallback;
    }

    /// <summary>
    /// Retry callback
    /// </summary>
    public void RetryClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);

        // PopupCount counts the errors that are stacked; when it reaches zero the popup closes,
        // otherwise the next error is shown.
        this.PopupCount--;

        this.ErrorMessages.Pop();
        this.CancelCallbacks.Pop();
        this.RetryCallbacks.Pop();
        // Runs the callback of the error being dismissed, captured before SetError overwrites it
        // below.
        if (this.RetryCallback != null)
            this.RetryCallback();
        
        if(PopupCount == 0)
            MenusPopupsManager.Instance.PopPopupOnStack();
        else
        {
            MenusPopupsManager.Instance.PopDuplicatePopupOnStack();

            Action retryCallback = RetryCallbacks.Peek() == EmptyCallback ? null : RetryCallbacks.Peek();
            Action cancelCallback = CancelCallbacks.Peek() == EmptyCallback ? null : CancelCallbacks.Peek();
            RetryCallbacks.Pop();
            CancelCallbacks.Pop();

            // SetError pushes onto the stacks again, so the error shown now is popped first.
            SetError(ErrorMessages.Pop(), retryCallback, cancelCallback);
        }
    }

    /// <summary>
    /// Cancel callback
    /// </summary>
    public void CancelClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
        
        this.PopupCount--;

        this.ErrorMessages.Pop();
        this.CancelCallbacks.Pop();
        this.RetryCallbacks.Pop();
        if (this.CancelCallback != null)
            this.CancelCallback();

        if (PopupCount == 0)
            MenusPopupsManager.Instance.PopPopupOnStack();
        else
        {
            MenusPopupsManager.Instance.PopDuplicatePopupOnStack();

            Action retryCallback = RetryCallbacks.Peek() == EmptyCallback ? null : RetryCallbacks.Peek();
            Action cancelCallback = CancelCallbacks.Peek() == EmptyCallback ? null : CancelCallbacks.Peek();
            RetryCallbacks.Pop();
            CancelCallbacks.Pop();

            // SetError pushes onto the stacks again, so the error shown now is popped first.
            SetError(ErrorMessages.Pop(), retryCallback, cancelCallback);
        }
    }

    /// <summary>
    /// Empty callback which help to know neither retry nor cancel was assigned
    /// </summary>
    private void EmptyCallback()
    { }
}
