/*
 * Row model for one modifier on an ordered item. It raises PropertyChanged only for modosito_ar
 * and modosito_darab, and only when the value really changes. A listener subscribed to it, such as
 * the modifier handler in termekgridtyp_alap, therefore reacts to edits of price or count but not
 * to edits of the other plain properties.
 */
using System.ComponentModel;

namespace tableload
{
    public class modositokgridtype : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        public modositokgridtype()
        {
            // flag 0 means no owning item has subscribed to PropertyChanged yet.
            // termekgridtyp_alap sets it to 1 right after subscribing, so repeated rebuilds do not
            // hook the same instance again.
            flag = 0;
            modosito_tipus = 0;
            modosito_mennyiseg = 0;
        }
        public int flag { get; set; }
        public long modositoid { get; set; }
        public string modosito_nev { get; set; }
        public double modosito_teljesar { get; set; }
        public int modosito_tipus { get; set; } //eddig minden modosito darabos volt, most már grammos is létezik. 0 = normál, 1 = grammos
        public double modosito_mennyiseg { get; set; } // azt mutatja, hogy egy grammos szorzónál hány grammnál tartunk most

        private double modosito_are;
        private int modosito_darabe;
        /// <summary>
        /// Unchanged values are ignored, so assigning the same price or count twice does not start
        /// another rebuild in the owning item.
        /// </summary>
        public double modosito_ar { get { return modosito_are; } set { if (modosito_are != value) { modosito_are = value; OnPropertyChanged("modosito_ar"); } } }
        public int modosito_darab { get { return modosito_darabe; } set { if (modosito_darabe != value) { modosito_darabe = value; OnPropertyChanged("modosito_darab"); } } }
    }
}
