// Stand-in for the outside syrotor.ui library: the base control of the program's option pages.
namespace syrotor.ui.PropertyCrtl
{
    public class TabPage : System.Windows.Forms.UserControl
    {
    }
}
