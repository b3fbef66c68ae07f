// Stand-in for the app store's billing (the platform's in-app purchase service; not rebuilt here):
// it answers "not purchased" to every purchase and restore. Only a test's own call to
// SetPurchasedForTest may make the product purchased; nothing in the game or the Player calls it.
namespace AppStore
{
    public static class Store
    {
        private static bool _purchased;

        public static bool Purchase() => _purchased;

        public static bool Restore() => _purchased;

        public static void SetPurchasedForTest(bool purchased) => _purchased = purchased;
    }
}
