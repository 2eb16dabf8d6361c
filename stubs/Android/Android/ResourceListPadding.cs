// Stands in for Android.Resource: the list item padding attributes (values as in framework-res.apk).
namespace Android
{
    public partial class Resource
    {
        public partial class Attribute
        {
            public const int ListPreferredItemPaddingStart = 0x010103bd;
            public const int ListPreferredItemPaddingEnd = 0x010103be;
        }
    }
}
