// Stand-in for Xamarin.Essentials (the served build is a reference assembly only): the phone
// stand-in drives the device side through the internal members.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Phone")]
