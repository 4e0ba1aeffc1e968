/*
 * Code-behind for the advanced options control; it only loads its XAML and declares a checkbox
 * handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace Marktplaats.Views
{
    public partial class AdvancedOptionsView : UserControl
    {
        public AdvancedOptionsView()
        {
            InitializeComponent();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
