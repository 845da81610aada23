/*
 * Code-behind for the history view; only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace SolsaRen.App.Views;

public partial class HistoryView : UserControl
{
    public HistoryView()
    {
        InitializeComponent();
    }
}
