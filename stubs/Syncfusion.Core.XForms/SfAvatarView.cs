// Stand-in for the Syncfusion.Xamarin.Core package (not served here): an avatar view holding its content type, character and corner radius.
using Xamarin.Forms;

namespace Syncfusion.XForms.AvatarView
{
    public enum ContentType { Default, Initials, AvatarCharacter, Custom }

    public enum AvatarCharacter
    {
        Avatar1, Avatar2, Avatar3, Avatar4, Avatar5, Avatar6, Avatar7, Avatar8, Avatar9, Avatar10, Avatar11, Avatar12, Avatar13,
        Avatar14, Avatar15, Avatar16, Avatar17, Avatar18, Avatar19, Avatar20, Avatar21, Avatar22, Avatar23, Avatar24, Avatar25
    }

    public class SfAvatarView : View
    {
        public ContentType ContentType { get; set; }
        public AvatarCharacter AvatarCharacter { get; set; }
        public double CornerRadius { get; set; }
    }
}
