using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace belvaLio.Models
{
    public class BusListModel : Response
    {
        public List<BusList> list { get; set; }
    }

    /// <summary>
    /// One bus or van of the unit. Changebtitle is bound by the star button, so it notifies the
    /// view when a confirmed favourite changes it.
    /// </summary>
    public class BusList : INotifyPropertyChanged
    {
        string changebtitle;

        public event PropertyChangedEventHandler PropertyChanged;

        public string bus_id { get; set; }
        public string bus_number { get; set; }
        public string vehicle_number { get; set; }
        public string description { get; set; }
        public string login_status { get; set; }
        public string fav { get; set; }
        public string bus_type { get; set; }
        public string btitle { get; set; }
        public ImageSource PhotoIcon { get; set; }

        public string Changebtitle
        {
            get { return changebtitle; }
            set
            {
                changebtitle = value;
                OnPropertyChanged();
            }
        }

        void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
