namespace SYDALIN.SMSOneClick.Mobile;

/// <summary>
/// The MAUI application that MauiProgram registers; its one window holds MainPage.
/// </summary>
public class App : Application
{
    protected override Window CreateWindow(IActivationState? activationState) => new Window(new MainPage());
}
