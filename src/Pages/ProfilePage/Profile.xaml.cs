/*
 * Shows the signed-in user's name and a list of profile rows, each with a label, a value and an
 * icon, all read from App.UserDetails. The constructor builds the XAML elements first, then
 * LoadProfile fills the bound collection and sizes the list to fit its rows.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using belvaLio.Models;
using belvaLio.Helpers;

namespace belvaLio.Pages.ProfilePage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Profile : ContentPage
    {
        /// <summary>
        /// Filled once for each page instance, then used as the list's item source.
        /// </summary>
        ObservableCollection<ProfileListModel> profileListModels = new ObservableCollection<ProfileListModel>();

        public Profile()
        {
            // Must run before UserName and listView are used, because it creates those elements
            // from the XAML.
            InitializeComponent();
            UserName.Text = App.UserDetails.passenger.name;
            LoadProfile();
        }

        

        /// <summary>
        /// Adds seven rows in display order. Four of them show the fixed text "Not Available"
        /// instead of user data.
        /// </summary>
        void LoadProfile()
        {
            profileListModels.Add(new ProfileListModel { Title = "User ID:", Value = App.UserDetails.passenger.employee_id, IconSource=Helpers.Helpers.GetImageFromResource("Assets/id.png") });
            profileListModels.Add(new ProfileListModel { Title = "Phone:",  Value = App.UserDetails.passenger.phone, IconSource = Helpers.Helpers.GetImageFromResource("Assets/phone-call.png") });
            profileListModels.Add(new ProfileListModel { Title = "Gender:",  Value = "Not Available", IconSource = Helpers.Helpers.GetImageFromResource("Assets/gender.png") });
            profileListModels.Add(new ProfileListModel { Title = "Date of Birth:", Value = "Not Available", IconSource = Helpers.Helpers.GetImageFromResource("Assets/birthday.png") });
            profileListModels.Add(new ProfileListModel { Title = "Blood Group:", Value = "Not Available", IconSource = Helpers.Helpers.GetImageFromResource("Assets/blood.png") });
            profileListModels.Add(new ProfileListModel { Title = "Nationality:", Value = "Not Available", IconSource = Helpers.Helpers.GetImageFromResource("Assets/nationality.png") });
            profileListModels.Add(new ProfileListModel { Title = "User Group:", Value = App.UserDetails.unit.unit_name, IconSource = Helpers.Helpers.GetImageFromResource("Assets/company.png") });
            listView.ItemsSource = profileListModels;
            // The height is the number of rows times the row height. For example, 7 rows at a
            // RowHeight of 50 gives 350.
            listView.HeightRequest = profileListModels.Count *listView.RowHeight;
            
        }
    }
}
