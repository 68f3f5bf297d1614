using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class NewItemSheet : UserControl
{
}
