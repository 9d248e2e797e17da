// Stand-in for Coding4Fun's phone prompts (Coding4Fun.Phone.Controls), which no package registry
// serves: Show() puts the prompt on the phone stand-in's screen, and the answer given there
// raises Completed.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Coding4Fun.Phone.Controls
{
    public enum PopUpResult
    {
        Cancelled,
        NoResponse,
        UserDismissed,
        Ok
    }

    public class PopUpEventArgs<T, TPopUpResult> : EventArgs
    {
        public T Result { get; set; }
        public TPopUpResult PopUpResult { get; set; }
        public Exception Error { get; set; }
    }

    /// <summary>A prompt as the phone's screen sees it: open ones are listed, the newest last.</summary>
    public abstract class PopUp : Control
    {
        public static List<PopUp> Open { get; } = new List<PopUp>();

        public string Title { get; set; }

        public virtual string Text => null;

        public virtual bool TakesText => false;

        public void Show() => Open.Add(this);

        /// <summary>Closes the prompt with OK (and the typed text) or Cancel.</summary>
        public void Answer(bool ok, string text)
        {
            Open.Remove(this);
            OnAnswered(ok ? PopUpResult.Ok : PopUpResult.Cancelled, text);
        }

        protected abstract void OnAnswered(PopUpResult result, string text);
    }

    public abstract class PopUp<T> : PopUp
    {
        public event EventHandler<PopUpEventArgs<T, PopUpResult>> Completed;

        protected void RaiseCompleted(T result, PopUpResult popUpResult) =>
            Completed?.Invoke(this, new PopUpEventArgs<T, PopUpResult> { Result = result, PopUpResult = popUpResult });
    }

    public class MessagePrompt : PopUp<string>
    {
        public string Message { get; set; }

        public bool IsCancelVisible { get; set; }

        public override string Text => Message;

        protected override void OnAnswered(PopUpResult result, string text) => RaiseCompleted(null, result);
    }

    public class InputPrompt : MessagePrompt
    {
        public bool IsAppBarVisible { get; set; }

        public bool IsSubmitOnEnterKey { get; set; }

        public override bool TakesText => true;

        protected override void OnAnswered(PopUpResult result, string text) => RaiseCompleted(result == PopUpResult.Ok ? text ?? "" : null, result);
    }

    public class AboutPrompt : PopUp<object>
    {
        public string VersionNumber { get; set; }

        public object Body { get; set; }

        public override string Text => "Version " + VersionNumber;

        protected override void OnAnswered(PopUpResult result, string text) => RaiseCompleted(null, result);
    }
}
