// Stand-in for the unserved Flex.UiWpfFramework library: its ObservableObject, handing on to the
// served MvvmLightLibsStd10 package, whose ObservableObject gives RaisePropertyChanged(string).
namespace Flex.UiWpfFramework.Mvvm
{
    public class ObservableObject : GalaSoft.MvvmLight.ObservableObject
    {
    }
}
