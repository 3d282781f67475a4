/*
 * An empty public class with only a parameterless constructor.
 */
namespace UserInterface
{
    public class UserInterfaceDll
    {
        public UserInterfaceDll()
        {
        }
    }
}
