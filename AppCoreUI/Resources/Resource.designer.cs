// Stand-in for the Resource.designer.cs the Android build generates from Resources/: the id of each resource the code names.
namespace QualeVel.Droid
{
    public partial class Resource
    {
        public partial class Style
        {
            // aapt resource value: 0x7F0C0000 (values/styles.xml)
            public const int AppStyle = 0x7f0c0000;
        }
    }
}
