using System.Windows;

namespace MpcHcVideoEditor
{
    public partial class App : Application
    {
    }
}
