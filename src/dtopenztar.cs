/*
 * Defines data holders for this program. Two of them raise PropertyChanged for some properties and
 * build display text from their fields. The others are a calculation holder, two XML response
 * shapes that share the root element Response, a result record with non-null defaults, and a flat
 * transaction record.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;

namespace tableload
{
    public class afabonttype : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        double nettoe;
        double afae;
        double bruttoe;
        public string szernev = "";
        /// <summary>
        /// Only szernev comes from the caller. afaid and the three int flags are reset to 0, while
        /// afanev stays null and afa_ertek stays 0.
        /// </summary>
        public afabonttype(string szernev)
        {
            this.szernev = szernev;
            afaid = 0;
            szervizdije = 0;
            reggelie = 0;
            drse = 0;
        }

        public long afaid { get; set; }
        public string afanev { get; set; }
        /// <summary>
        /// Only netto, afa and brutto raise PropertyChanged. The other properties change silently,
        /// including afa_ertek, which gyorsnev reads.
        /// </summary>
        public double netto
        {
            get { return nettoe; }
            set { nettoe = value; OnPropertyChanged("netto"); }
        }
        public double afa
        {
            get { return afae; }
            set { afae = value; OnPropertyChanged("afa"); }
        }
        public double brutto
        {
            get { return bruttoe; }
            set { bruttoe = value; OnPropertyChanged("brutto"); }
        }
        public double afa_ertek { get; set; }
        public int szervizdije { get; set; }
        public int drse { get; set; }
        public int reggelie { get; set; }
        public FontWeight? fw { get; set; }
        public string gyorsnev
        {
            get
            {
                // With szervizdije exactly 1 the text is prefixed: szernev "A" and afa_ertek 27
                // give "A 27%", and any other value gives just "27%". double.ToString uses the
                // current culture, so 5.5 may appear as "5,5%".
                if (szervizdije == 1) return szernev + " " + afa_ertek.ToString() + "%";
                else return afa_ertek.ToString() + "%";
            }
        }
    }

    public class menufizetkiszamoltype
    {
        public long menuid { get; set; }
        /// <summary>
        /// A public field rather than a property, starting at 0; WPF data binding cannot target it,
        /// unlike the properties beside it.
        /// </summary>
        public double menuarelkoltve = 0;
        public double menuteljesar { get; set; }
        public double fomenuar { get; set; }
        public double fomenudarab { get; set; }
        public int utolsoelem { get; set; }
    }

    public class fizetestype : INotifyPropertyChanged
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
        double osszege = 0;
        public string tranzakcioszam { get; set; }
        public long penznem { get; set; }
        public short fpatkuld { get; set; }
        public int alappenznem { get; set; }
        public double osszeg
        {
            get
            {
                return osszege;
            }
            set
            {
                // osszegnev is computed from osszeg, so both names are raised to refresh bindings
                // to either. Changing arfolyam or rovidnev alone raises nothing, so bound
                // osszegnev text stays as it was until osszeg is set again.
                osszege = value;
                OnPropertyChanged("osszeg");
                OnPropertyChanged("osszegnev");
            }
        }
        public double arfolyam { get; set; }
        public string hosszunev { get; set; }
        public string rovidnev { get; set; }
        public string osszegnev
        {
            get
            {
                // Any rate other than exactly 1 adds a second line holding osszeg times arfolyam,
                // rounded to globals.alappenzkerek digits and followed by globals.alappenznem. For
                // example, osszeg 10 and arfolyam 400 put 4000 in brackets. An unset arfolyam is
                // 0, which also takes this branch and shows 0.
                if (arfolyam != 1)
                    return globals.szamformaz(osszeg) + " " + rovidnev + "\n(" + globals.szamformaz(Math.Round(osszeg * arfolyam, globals.alappenzkerek)) + globals.alappenznem + ")";
                else
                    return globals.szamformaz(osszeg) + " " + rovidnev;
            }
        }
        public int kesz { get; set; }
    }

    /// <summary>
    /// Both response classes bind to a root element named Response, so the same XML text can be
    /// read into either. XmlSerializer maps ErrorCode and Data or Status to child elements of those
    /// names, and any that are missing stay null.
    /// </summary>
    [XmlRoot("Response")]
    public class priorcashResponse
    {
        public string ErrorCode { get; set; }
        public string Data { get; set; }
    }

    [XmlRoot("Response")]
    public class priorcashResponseAlap
    {
        public string ErrorCode { get; set; }
        public string Status { get; set; }
    }

    public class prioreladasvalasztype
    {
        public prioreladasvalasztype()
        {
            // Strings start empty and the ints at 0, so a result that is never filled in still
            // reads as siker 0 with no null text.
            siker = 0; transzam = ""; hiba = ""; ujra = 0;
        }
        public int siker { get; set; }
        public int ujra { get; set; }
        public string transzam { get; set; }
        public string hiba { get; set; }
    }

    public class vivovalasz
    {
        /// <summary>
        /// Plain holder with no logic. datum and datumstring are set independently and nothing
        /// keeps them in agreement; fizosszeg is the only numeric field.
        /// </summary>
        public DateTime datum { get; set; }
        public string datumstring { get; set; }
        public string transzam { get; set; }
        public string expirationdate { get; set; }
        public string cardholdername { get; set; }
        public string cardholderprint { get; set; }
        public string nyomtatasiadatok { get; set; }
        public string tid { get; set; }
        public string auth { get; set; }
        public string cardtype { get; set; }
        public string cardnum { get; set; }
        public string stan { get; set; }
        public string orderCode { get; set; }
        public string respMessageResp { get; set; }
        public double fizosszeg { get; set; }
    }
}
