// Stands in for Android.Resource, the framework resource ids (values as in framework-res.apk).
namespace Android
{
    public partial class Resource
    {
        public partial class Attribute
        {
            public const int ListDivider = 0x01010214;
            public const int TextColorPrimary = 0x01010036;
            public const int TextColorSecondary = 0x01010038;
            public const int TextColorPrimaryInverse = 0x01010039;
        }

        public partial class Color
        {
            public const int White = 0x0106000b;
            public const int Black = 0x0106000c;
        }

        public partial class Id
        {
            public const int Content = 0x01020002;
            public const int Text1 = 0x01020014;
            public const int Home = 0x0102002c;
        }

        public partial class Layout
        {
            public const int SimpleListItem1 = 0x01090003;
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
        }

        public partial class String
        {
            public const int Cancel = 0x01040000;
            public const int Ok = 0x0104000a;
        }
    }
}
