// Stand-in for the Rg.Plugins.Popup package (not served here): only the members LandeTec calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>The popup stack. There is no renderer: the host watches <see cref="StackChanged"/>,
    /// draws the popups and sends them Appearing/Disappearing.</summary>
    public interface IPopupNavigation
    {
        /// <summary>Raised after a push or removal changed the stack.</summary>
        event EventHandler StackChanged;

        /// <summary>A snapshot of the stack, bottom first.</summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        public static Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            return Instance.RemovePageAsync(page, animate);
        }
    }

    internal class PopupStackNavigation : IPopupNavigation
    {
        private readonly List<PopupPage> _stack = new List<PopupPage>();

        public event EventHandler StackChanged;

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (_stack) { return _stack.ToArray(); } }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            lock (_stack)
            {
                _stack.Add(page);
            }
            // A shown popup belongs to the application, as on the device.
            if (Application.Current != null)
                page.Parent = Application.Current;
            OnStackChanged();
            return Task.CompletedTask;
        }

        public Task PopAllAsync(bool animate = true)
        {
            PopupPage[] removed;
            lock (_stack)
            {
                removed = _stack.ToArray();
                _stack.Clear();
            }
            foreach (var page in removed)
                Detach(page);
            if (removed.Length > 0)
                OnStackChanged();
            return Task.CompletedTask;
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            bool removed;
            lock (_stack)
            {
                removed = _stack.Remove(page);
            }
            if (removed)
            {
                Detach(page);
                OnStackChanged();
            }
            return Task.CompletedTask;
        }

        private static void Detach(PopupPage page)
        {
            if (page.Parent != null && page.Parent == Application.Current)
                page.Parent = null;
        }

        private void OnStackChanged()
        {
            StackChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
