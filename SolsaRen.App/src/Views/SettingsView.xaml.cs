/*
 * Code-behind for the settings view; only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace SolsaRen.App.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
