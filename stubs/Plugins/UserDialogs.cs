// Stand-in for Acr.UserDialogs: alerts, confirms and loading dialogs stay open on the stand-in
// screen until the user answers them (or, for loading, until the app hides them).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IProgressDialog
    {
        bool IsShowing { get; }
        void Hide();
    }

    public interface IUserDialogs
    {
        void Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
        void ShowLoading(string title = null);
        void HideLoading();
        IProgressDialog Loading(string title = null);
    }

    /// <summary>
    /// One open dialog. Loading dialogs have no answer; the others wait for ok, cancel or a pick.
    /// </summary>
    public class OpenDialog : IProgressDialog
    {
        readonly TaskCompletionSource<int> _answer = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);

        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public bool IsLoading { get; set; }
        public IList<string> Choices { get; set; }

        /// <summary>1 for ok, 0 for cancel, or 100 + the index of a picked choice.</summary>
        public Task<int> Answer => _answer.Task;

        public bool IsShowing => UserDialogs.IsOpen(this);

        public void Hide() => Close(0);

        public void Close(int answer)
        {
            UserDialogs.Remove(this);
            _answer.TrySetResult(answer);
        }
    }

    public class UserDialogs : IUserDialogs
    {
        static readonly List<OpenDialog> _open = new List<OpenDialog>();

        public static IUserDialogs Instance { get; } = new UserDialogs();

        public static IList<OpenDialog> Open
        {
            get { lock (_open) return _open.ToList(); }
        }

        public static OpenDialog Show(OpenDialog dialog)
        {
            lock (_open) _open.Add(dialog);
            return dialog;
        }

        internal static bool IsOpen(OpenDialog dialog)
        {
            lock (_open) return _open.Contains(dialog);
        }

        internal static void Remove(OpenDialog dialog)
        {
            lock (_open) _open.Remove(dialog);
        }

        /// <summary>
        /// Returns nothing here, while the library's Alert returns an IDisposable that closes the
        /// alert.
        /// </summary>
        public void Alert(string message, string title = null, string okText = null) =>
            Show(new OpenDialog { Message = message, Title = title, OkText = okText ?? "OK" });

        public Task AlertAsync(string message, string title = null, string okText = null) =>
            Show(new OpenDialog { Message = message, Title = title, OkText = okText ?? "OK" }).Answer;

        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null) =>
            await Show(new OpenDialog { Message = message, Title = title, OkText = okText ?? "OK", CancelText = cancelText ?? "Cancel" }).Answer == 1;

        /// <summary>
        /// Opens another loading dialog on every call, while Acr.UserDialogs keeps a single one
        /// when ShowLoading is called again.
        /// </summary>
        public void ShowLoading(string title = null) => Loading(title);

        /// <summary>
        /// Hides every open loading dialog, including those from Loading, while the library's
        /// HideLoading closes only the one ShowLoading opened.
        /// </summary>
        public void HideLoading()
        {
            foreach (var dialog in Open.Where(d => d.IsLoading)) dialog.Hide();
        }

        public IProgressDialog Loading(string title = null) =>
            Show(new OpenDialog { Title = title, IsLoading = true });
    }
}
