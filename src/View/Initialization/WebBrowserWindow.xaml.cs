/*
 * Window of the sign-in browser; Redirect navigates its browser control by setting Source to the
 * given Uri.
 */
using System;
using System.Windows;

namespace welvitec.Setup.View.Initialization
{
    /// <summary>
    /// Browser window of the sign-in.
    /// </summary>
    public partial class WebBrowserWindow : Window
    {
        public WebBrowserWindow()
        {
            InitializeComponent();
        }

        public void Redirect(Uri uri)
        {
            webBrowser.Source = uri;
        }
    }
}
