// Stands in for FreshMvvm's FreshIOC: the static container the app registers its services in and
// resolves them (and its page models and pages) from.
namespace FreshMvvm
{
    public static class FreshIOC
    {
        private static readonly IFreshIOC _container = new FreshIOCContainer();

        public static IFreshIOC Container
        {
            get { return _container; }
        }
    }
}
