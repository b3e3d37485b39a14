/*
 * Code-behind for a user control whose constructor only loads its XAML, so its behaviour comes
 * from that markup and its bindings.
 */
using ERODS.Util;
using System.Windows;
using System.Windows.Controls;
using LANMEMEX.ELD.Data.Local;
using LANMEMEX.ELD.Models;
using ERODS.ViewModels;
using Microsoft.Win32;
using LANMEMEX.ELD.Models.eRODS;
using System.Windows.Controls.Primitives;
using Page = System.Windows.Controls.Page;
using Telerik.Windows.Controls.Navigation;
using ERODS.Converters;

namespace ERODS.Modals
{
    /// <summary>
    /// Interaction logic for ERODList.xaml
    /// </summary>
    public partial class ERODList : UserControl
    {
        public ERODList()
        {
            InitializeComponent();
        }
    }
}
