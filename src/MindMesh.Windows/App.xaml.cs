using System.Windows;

namespace MindMesh.Windows;

public partial class App : Application
{
}
