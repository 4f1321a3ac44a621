using System.Windows;

namespace welvitec.Setup
{
    public partial class App : Application
    {
    }
}
