// The launcher's part: hands MainActivity to the stand-in Android device (stubs/AndroidDevice.cs).
// Arguments: [properties file] [--tv]; commands on standard input, one a line.
StandIn.AndroidDevice.Run(typeof(normeRio.Forms.Droid.MainActivity), args);
