/*
 * User control whose code-behind only loads its XAML layout.
 */
using Microsoft.UI.Xaml.Controls;

namespace Nebenkostenabrechnung.Ansichten
{
    public sealed partial class VerwalterSeite : UserControl
    {
        public VerwalterSeite()
        {
            InitializeComponent();
        }
    }
}
