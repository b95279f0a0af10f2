namespace TorteTix.App;

public partial class App : System.Windows.Application
{
}
