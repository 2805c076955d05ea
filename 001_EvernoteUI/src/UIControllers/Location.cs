/*
 * Holds one place for binding: an address plus latitude, longitude and altitude. Each setter
 * stores the value and raises a property-changed notification only when the new value differs from
 * the old one, so bound controls refresh only on real changes. LocationDialogController uses an
 * instance as its dialog's DataContext.
 */
using Evernote.Core.Entities;

namespace Evernote.UI.UIControllers
{
    public class Location : BindableObject
    {
        #region Private Fields
        private double _latitude;
        private double _longitude;
        private double _altitude;
        private string _address;
        #endregion
        
        #region Public Properties
        public string Address
        {
            get { return _address; }
            set
            {
                if (_address != value)
                {
                    _address = value;
                    RaisePropertyChanged("Address");
                }
            }
        }
        public double Latitude
        {
            get { return _latitude; }
            set
            {
                // The != test on doubles means NaN never equals itself, so assigning NaN raises
                // the notification every time; the same holds for the other coordinates.
                if (_latitude != value)
                {
                    _latitude = value;
                    RaisePropertyChanged("Latitude");
                }
            }
        }
        public double Longitude
        {
            get { return _longitude; }
            set
            {
                if (_longitude != value)
                {
                    _longitude = value;
                    RaisePropertyChanged("Longitude");
                }
            }
        }
        public double Altitude
        {
            get { return _altitude; }
            set
            {
                if (_altitude != value)
                {
                    _altitude = value;
                    RaisePropertyChanged("Altitude");
                }
            }
        }
        #endregion
    }
}
