using System.Collections.Generic;
using Xamarin.Forms;

namespace belvaLio.Models
{
    /// <summary>
    /// A country the passenger can log in from. PhoneFormat is a sample of the digits after
    /// PhoneCode; its length sets the shortest number accepted.
    /// </summary>
    public class Country
    {
        public string NativeName { get; set; }
        public string PhoneCode { get; set; }
        public string PhoneFormat { get; set; }
        public ImageSource Image { get; set; }

        public static List<Country> All => new List<Country>
        {
            new Country { NativeName = "Malaysia", PhoneCode = "+60", PhoneFormat = "123456789", Image = Helpers.Helpers.GetImageFromResource("Assets.flag.png") },
            new Country { NativeName = "Singapore", PhoneCode = "+65", PhoneFormat = "91234567", Image = Helpers.Helpers.GetImageFromResource("Assets.flag.png") },
            new Country { NativeName = "Indonesia", PhoneCode = "+62", PhoneFormat = "8123456789", Image = Helpers.Helpers.GetImageFromResource("Assets.flag.png") },
            new Country { NativeName = "Thailand", PhoneCode = "+66", PhoneFormat = "812345678", Image = Helpers.Helpers.GetImageFromResource("Assets.flag.png") }
        };
    }
}
