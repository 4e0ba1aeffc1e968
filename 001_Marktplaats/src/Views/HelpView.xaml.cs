/*
 * Code-behind for the help control; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Marktplaats.Views
{
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    public partial class HelpView : UserControl
    {
        public HelpView()
        {
            InitializeComponent();
        }
    }
}
