// Stand-in for the Syncfusion.Xamarin.Core package (not served here): an avatar view holding its content type, character and corner radius.
using Xamarin.Forms;

namespace Syncfusion.XForms.AvatarView
{
    public enum ContentType { Initials, AvatarCharacter }

    public enum AvatarCharacter { Avatar5 }

    public class SfAvatarView : View
    {
        public ContentType ContentType { get; set; }
        public AvatarCharacter AvatarCharacter { get; set; }
        public double CornerRadius { get; set; }
    }
}
