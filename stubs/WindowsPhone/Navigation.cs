// Stand-in for System.Windows.Navigation and the phone's frame and page (Microsoft.Phone.Controls).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace System.Windows.Navigation
{
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    /// <summary>
    /// Carries no Uri, Content or NavigationMode, unlike the platform's, so a Navigated handler
    /// can't tell where the frame went or how.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Carries no Exception, Uri or Handled here, unlike the platform's, so a NavigationFailed
    /// handler can't learn the cause or mark the failure handled.
    /// </summary>
    public class NavigationFailedEventArgs : EventArgs
    {
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame mFrame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            mFrame = frame;
        }

        public bool Navigate(Uri source)
        {
            return mFrame.Navigate(source);
        }

        public void GoBack()
        {
            mFrame.GoBack();
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        internal Uri Source { get; set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }
    }

    /// <summary>
    /// Navigates, as the phone does, on the UI thread after the caller returns: the page of the
    /// XAML's x:Class is created and shown, Navigated is raised, the pages get OnNavigatedFrom and
    /// OnNavigatedTo, then the old tree Unloaded and the new one Loaded.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> mBackStack = new Stack<PhoneApplicationPage>();
        private readonly NavigationService mService;

        public PhoneApplicationFrame()
        {
            mService = new NavigationService(this);
            Created = this;
        }

        /// <summary>
        /// The app's frame, which the phone navigates to the first page.
        /// </summary>
        internal static PhoneApplicationFrame Created { get; private set; }

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool CanGoBack
        {
            get { return mBackStack.Count > 0; }
        }

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => Open(source));
            return true;
        }

        public void GoBack()
        {
            Dispatcher.BeginInvoke(() =>
            {
                // With nothing on the back stack, the queued step silently does nothing, whereas
                // the phone's frame throws InvalidOperationException from GoBack when CanGoBack is
                // false.
                if (mBackStack.Count > 0)
                {
                    Show(mBackStack.Pop(), false);
                }
            });
        }

        private void Open(Uri source)
        {
            PhoneApplicationPage page;
            try
            {
                Type type = XamlLoader.ClassOf(source, Application.Current.GetType().Assembly);
                page = (PhoneApplicationPage)Activator.CreateInstance(type);
            }
            catch (Exception ex)
            {
                Exception error = ex is TargetInvocationException ? ex.InnerException : ex;
                Console.WriteLine("Frame: navigation to " + source + " failed: " + error.Message);
                if (NavigationFailed != null)
                {
                    NavigationFailed(this, new NavigationFailedEventArgs());
                }
                return;
            }
            page.Source = source;
            Show(page, true);
        }

        private void Show(PhoneApplicationPage page, bool forward)
        {
            PhoneApplicationPage old = Content as PhoneApplicationPage;
            if (forward && old != null)
            {
                mBackStack.Push(old);
            }
            Console.WriteLine("Frame: " + page.Source);
            page.NavigationService = mService;
            SetContentQuietly(page);
            NavigationEventArgs args = new NavigationEventArgs();
            if (Navigated != null)
            {
                Navigated(this, args);
            }
            if (old != null)
            {
                old.NavigatedFrom(args);
            }
            page.NavigatedTo(args);
            if (old != null)
            {
                old.SetLoaded(false);
            }
            page.SetLoaded(true);
        }

        /// <summary>
        /// The user comes back from a task (the store, the browser): the page is left and shown again.
        /// </summary>
        internal void ReturnFromTask()
        {
            Dispatcher.BeginInvoke(() =>
            {
                PhoneApplicationPage page = Content as PhoneApplicationPage;
                if (page != null)
                {
                    NavigationEventArgs args = new NavigationEventArgs();
                    page.NavigatedFrom(args);
                    page.NavigatedTo(args);
                }
            });
        }
    }
}
