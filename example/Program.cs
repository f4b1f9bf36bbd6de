// Android's launcher starts the app's launcher activity; the stand-in screen then takes commands
// from standard input, one a line.
using System;
using Xamarin.Forms.Platform.Android;

Launcher.Start(typeof(PeltaLin.Droid.SplashActivity));
Screen.RunConsole(Console.In);
