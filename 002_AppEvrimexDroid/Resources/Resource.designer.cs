// What Android's build generates from Resources/ (the ids of the two layouts MainActivity names).
namespace AppEvrimex.Droid
{
    public partial class Resource
    {
        public partial class Layout
        {
            public const int Tabbar = 0x7f0b0001;
            public const int Toolbar = 0x7f0b0002;
        }
    }
}
