/*
 * Code-behind for a user control whose content lies entirely in its XAML; the constructor only
 * loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Most.UI.View
{
    /// <summary>
    /// Interaction logic for GameCenterUnavailableView.xaml
    /// </summary>
    public partial class GameCenterUnavailableView : UserControl
    {
        public GameCenterUnavailableView()
        {
            InitializeComponent();
        }
    }
}
