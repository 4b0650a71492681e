/*
 * Loads the window's XAML and forwards a button click to MailTo on its DataContext, which must be
 * a MainWindowViewModel or the cast throws.
 */
using System.Windows;
using Microsoft.VisualBasic.CompilerServices;

namespace pu_PrijsUpdater
{
    [DesignerGenerated()]
    public partial class MainWindow : Window
    {
        [System.Diagnostics.DebuggerNonUserCode()]
        public MainWindow() : base()
        {
            InitializeComponent();
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindowViewModel)DataContext).MailTo();
        }
    }
}
