// Stand-in for the Acr.UserDialogs package (not served here): a device's dialogs, kept and printed.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Black is the only mask in this stub, while the package's MaskType also has None, Clear and
    /// Gradient.
    /// </summary>
    public enum MaskType { Black }

    public enum ToastPosition { Top }

    public interface IUserDialogs
    {
        void ShowLoading(string title, MaskType? maskType);
        void HideLoading();
        IDisposable Toast(ToastConfig config);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogsImplementation();
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; }
        public Color? BackgroundColor { get; private set; }
        public TimeSpan Duration { get; private set; } = TimeSpan.FromMilliseconds(2500);

        public ToastConfig SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            return this;
        }

        public ToastConfig SetPosition(ToastPosition position)
        {
            // This stub drops the position, while Acr.UserDialogs keeps it on the config and
            // places the toast there.
            return this;
        }

        public ToastConfig SetDuration(int millis)
        {
            Duration = TimeSpan.FromMilliseconds(millis);
            return this;
        }
    }

    // The screen: at most one loading indicator, and the toasts showing until disposed or their duration ends.
    public class UserDialogsImplementation : IUserDialogs
    {
        readonly object gate = new object();
        readonly List<Shown> showing = new List<Shown>();
        string loading;

        public IReadOnlyList<ToastConfig> Showing
        {
            get { lock (gate) { return showing.ConvertAll(s => s.Config); } }
        }

        public void ShowLoading(string title, MaskType? maskType)
        {
            lock (gate)
            {
                loading = title;
                Console.WriteLine("[loading] " + loading.Trim());
            }
        }

        public void HideLoading()
        {
            lock (gate)
            {
                if (loading == null)
                    return;
                loading = null;
                Console.WriteLine("[loading] hidden");
            }
        }

        public IDisposable Toast(ToastConfig config)
        {
            var shown = new Shown(this, config);
            lock (gate)
            {
                showing.Add(shown);
                if (!string.IsNullOrWhiteSpace(config.Message))
                    Console.WriteLine("[toast] " + config.Message.Trim());
            }
            Task.Delay(config.Duration).ContinueWith(_ => shown.Dispose());
            return shown;
        }

        class Shown : IDisposable
        {
            readonly UserDialogsImplementation screen;

            public Shown(UserDialogsImplementation screen, ToastConfig config)
            {
                this.screen = screen;
                Config = config;
            }

            public ToastConfig Config { get; }

            public void Dispose()
            {
                lock (screen.gate) { screen.showing.Remove(this); }
            }
        }
    }
}
