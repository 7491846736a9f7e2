// Stand-in for MAUI's Android layer (Microsoft.Maui on net10.0-android): MauiApplication builds the
// MAUI app, MauiAppCompatActivity holds its window and hands it the activity's life cycle.
using Android.App;
using Android.OS;
using Android.Runtime;
using Microsoft.Maui.Controls.Internals;

namespace Microsoft.Maui
{
    public abstract class MauiApplication(IntPtr handle, JniHandleOwnership ownership) : Android.App.Application
    {
        public static MauiApplication Current { get; private set; } = null!;
        public IServiceProvider Services { get; protected set; } = null!;
        public IApplication Application { get; protected set; } = null!;

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            Current = this;
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
            base.OnCreate();
        }
    }

    public class MauiAppCompatActivity : Activity
    {
        IWindow window = null!;

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            DependencyService.RegisterSingleton<IFontNamedSizeService>(new AndroidFontSizes());
            ActivityStateManager.Default.Current = this;
            var app = MauiApplication.Current;
            window = app.Application.CreateWindow(new ActivationState(new MauiContext(app.Services)));
            window.Created();
        }

        protected override void OnResume() { base.OnResume(); window.Activated(); window.Resumed(); }
        protected override void OnPause() { window.Deactivated(); base.OnPause(); }
        protected override void OnStop() { window.Stopped(); base.OnStop(); }
        protected override void OnDestroy() { window.Destroying(); base.OnDestroy(); }

        class AndroidFontSizes : IFontNamedSizeService
        {
            /// <summary>
            /// Every size but Body is 14 here, while MAUI on Android gives each named size its own
            /// value.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
                size == NamedSize.Body ? 16 : 14;
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public class ActivityStateManager
    {
        internal Activity? Current;

        public static ActivityStateManager Default { get; } = new();
        public Activity? GetCurrentActivity() => Current;
    }
}
