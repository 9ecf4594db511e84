// Stand-in plumbing: the Forms renderer and Essentials stand-ins reach the device's system services.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Xamarin.Forms.Platform.Android")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Xamarin.Essentials")]
