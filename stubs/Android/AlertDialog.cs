// Stand-in for Android.App.AlertDialog: a shown dialog is printed as plain text and kept in a list of open dialogs, where the host answers it as a user would (a button, a list item, typed text, a date), which runs the listeners the builder was given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class AlertDialog
    {
        private static readonly List<AlertDialog> _open = new List<AlertDialog>();

        private readonly Dictionary<DialogButtonType, Button> _buttons = new Dictionary<DialogButtonType, Button>();
        private readonly Dictionary<DialogButtonType, EventHandler<DialogClickEventArgs>> _buttonHandlers = new Dictionary<DialogButtonType, EventHandler<DialogClickEventArgs>>();
        private EventHandler<DialogClickEventArgs> _itemHandler;

        private AlertDialog()
        {
        }

        /// <summary>
        /// Raised on the showing thread each time a dialog is shown.
        /// </summary>
        public static event Action<AlertDialog> Shown;

        /// <summary>
        /// The dialogs on screen, oldest first.
        /// </summary>
        public static IList<AlertDialog> Open
        {
            get
            {
                lock (_open)
                    return _open.ToList();
            }
        }

        public string Title { get; private set; }

        public string Message { get; private set; }

        public IList<string> Items { get; private set; }

        public int CheckedItem { get; private set; } = -1;

        public View View { get; private set; }

        public bool IsShowing
        {
            get
            {
                lock (_open)
                    return _open.Contains(this);
            }
        }

        /// <summary>
        /// Returns the dialog on top of the screen, waiting up to the timeout for one to be shown;
        /// null if none was.
        /// </summary>
        public static AlertDialog WaitForOpen(TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            lock (_open)
            {
                while (_open.Count == 0)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        return null;
                    Monitor.Wait(_open, left);
                }
                return _open[_open.Count - 1];
            }
        }

        public Button GetButton(DialogButtonType whichButton)
        {
            _buttons.TryGetValue(whichButton, out var button);
            return button;
        }

        public void Show()
        {
            lock (_open)
            {
                _open.Add(this);
                Monitor.PulseAll(_open);
            }
            Console.WriteLine(Describe());
            Shown?.Invoke(this);
        }

        public void Dismiss()
        {
            lock (_open)
                _open.Remove(this);
        }

        /// <summary>
        /// A tap on the button: the dialog closes and the button's listener runs. A disabled
        /// button does nothing.
        /// </summary>
        public void Click(DialogButtonType whichButton)
        {
            var button = _buttons[whichButton];
            Console.WriteLine($"[Dialog] {Title}: {button.Text}{(button.Enabled ? "" : " (disabled)")}");
            if (!button.Enabled)
                return;

            Dismiss();
            _buttonHandlers[whichButton]?.Invoke(this, new DialogClickEventArgs((int)whichButton));
        }

        /// <summary>
        /// A tap on a list item: the item becomes the checked one and the list's listener runs; the
        /// dialog stays open unless the listener closes it.
        /// </summary>
        public void SelectItem(int index)
        {
            Console.WriteLine($"[Dialog] {Title}: {Items[index]}");
            CheckedItem = index;
            _itemHandler?.Invoke(this, new DialogClickEventArgs(index));
        }

        /// <summary>
        /// Types the text into the dialog's text field.
        /// </summary>
        public void SetText(string text)
        {
            ((EditText)View).Text = text;
        }

        /// <summary>
        /// Sets the dialog's date picker.
        /// </summary>
        public void SetDate(DateTime dateTime)
        {
            ((DatePicker)View).DateTime = dateTime;
        }

        private string Describe()
        {
            var lines = new List<string> { $"[Dialog] {Title}" };
            if (!string.IsNullOrEmpty(Message))
                lines.Add("  " + Message);
            if (Items != null)
                lines.AddRange(Items.Select((item, index) => $"  {(index == CheckedItem ? "*" : " ")}{index}) {item}"));
            if (View is EditText input)
                lines.Add($"  [{input.Hint}] {(input.InputType.HasFlag(Android.Text.InputTypes.TextVariationPassword) ? "" : input.Text)}");
            if (View is DatePicker picker)
                lines.Add($"  {picker.DateTime:g} ({picker.MinDate:g} - {picker.MaxDate:g})");
            lines.Add("  " + string.Join("  ", _buttons.OrderBy(button => button.Key).Select(button => $"[{button.Key}: {button.Value.Text}]")));
            return string.Join(System.Environment.NewLine, lines);
        }

        public class Builder
        {
            private readonly AlertDialog _dialog = new AlertDialog();

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(DialogButtonType.Positive, text, handler);
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(DialogButtonType.Negative, text, handler);
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(DialogButtonType.Neutral, text, handler);
            }

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Items = items;
                _dialog.CheckedItem = checkedItem;
                _dialog._itemHandler = handler;
                return this;
            }

            public Builder SetView(View view)
            {
                _dialog.View = view;
                return this;
            }

            public AlertDialog Create()
            {
                return _dialog;
            }

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }

            /// <summary>
            /// As on Android, a button without text is not shown.
            /// </summary>
            private Builder SetButton(DialogButtonType whichButton, string text, EventHandler<DialogClickEventArgs> handler)
            {
                if (string.IsNullOrEmpty(text))
                    return this;

                _dialog._buttons[whichButton] = new Button { Text = text };
                _dialog._buttonHandlers[whichButton] = handler;
                return this;
            }
        }
    }
}
