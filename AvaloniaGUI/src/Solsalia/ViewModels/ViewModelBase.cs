/*
 * Common base for view models, giving ReactiveUI property change notification.
 */
using ReactiveUI;

namespace Solsalia.ViewModels
{
    public class ViewModelBase : ReactiveObject
    {
    }
}
