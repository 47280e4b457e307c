/*
 * Supplies a Nancy bootstrapper that adds nothing to DefaultNancyBootstrapper's behavior.
 */
namespace ZennoLix
{
    public class Bootstrapper : Nancy.DefaultNancyBootstrapper
    {
        public Bootstrapper()
        {
        }
    }
}
