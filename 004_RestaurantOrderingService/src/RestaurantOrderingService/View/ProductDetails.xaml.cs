/*
 * Code-behind for a window whose content comes wholly from its XAML, so the constructor only loads
 * that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace RestaurantOrderingService.View
{
    /// <summary>
    /// Interaction logic for ProductDetails.xaml
    /// </summary>
    public partial class ProductDetails : Window
    {
        public ProductDetails()
        {
            InitializeComponent();
        }
    }
}
