/*
 * Models one order line in a WPF order grid: price, quantity, modifiers, discount, round and
 * time-tariff state. Each of these is exposed through properties that raise PropertyChanged for
 * the derived display values depending on them. Modifiers live in modositok. Each collection
 * change, and each notified price or count change on a subscribed modifier, runs modositovaltozas,
 * which rebuilds the name strings, the modifier price sum and the weighed-quantity offset. Prices
 * flow from termekar plus the discounted modifier sum into termekarmod, then times termekdarab
 * into autofizetendoosszeg. Changing kor_szam or extramodos fires korchange for a containing list,
 * and the tariff timer's tick body is left to subclasses.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Media;
using System.Globalization;
using System.Threading;
using tableload;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace tableload
{
    public class termekgridtyp_alap : INotifyPropertyChanged
    {

        /// <summary>
        /// Ticks every minute into the virtual Timer1_Tick. The tarifa and tar_start setters are
        /// what start and stop it.
        /// </summary>
        public DispatcherTimer timer1; //TARIFÁNÁL LÉVŐ TERMÉKEKHEZ TARTOZÓ TIMER
        private double termekdarabe;
        private string termeknev_teljese;
        private double termekare;
        private SolidColorBrush sorszine;
        /// <summary>
        /// Rounding digits, currency suffix and round label used by the display strings. The
        /// constructor replaces these defaults through alappenzkerekbetolt. alappenzkerek must stay
        /// within 0..5, because termekarmod passes alappenzkerek + 10 digits to Math.Round, which
        /// accepts 0..15.
        /// </summary>
        public int alappenzkerek = 0;
        public string alappenznem = " Ft";
        public string kor = "Kör";
        private LinearGradientBrush piroshatter = new LinearGradientBrush();
        private SolidColorBrush transhatter = new SolidColorBrush(Colors.Transparent);
        private SolidColorBrush black = new SolidColorBrush(Colors.Black);
        private SolidColorBrush white = new SolidColorBrush(Colors.White);
        public int tarifaatmenetistop = 0; //1 = menj tovább a tarifában , 0 = ne
        public int kapkedvez = 1; //1 amikor tényleg a +/- gomb lett lenyomva nem pedig a toroltt kajanal 0
        /// <summary>
        /// Filled from the four comma-separated parts of tarifa in this order; within this class
        /// they are only written, in the tarifa setter.
        /// </summary>
        public double tar_alap = 0;
        public double tar_kezd = 0;
        public double tar_idokoz = 0;
        public double tar_ar = 0;
        /// <summary>
        /// Raw sum of darab × teljesar over the non-weighed modifiers; the modositoosszeg getter
        /// divides it by termekdarab for g and dkg units.
        /// </summary>
        public double modositoosszege = 0;
        private string extramodose = "";
        public string fizetosmodositoneveke = "";
        public string modositoneveke = "";
        public string modosito_mennyiseg_neveke = "";
        private string kiszerelesneve = "";
        /// <summary>
        /// Sum of darab × mennyiseg over the weighed modifiers. darab and termekdarabfelütött
        /// subtract it from termekdarab.
        /// </summary>
        private double termek_db_modose = 0;
        public double szamlanyomtatasar { get; set; }

        public int syncfel { get; set; }

        public termekgridtyp_alap()
        {
            CultureInfo ci = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            ci.DateTimeFormat.ShortDatePattern = "yyyy-MM-dd HH:mm:ss";
            ci.DateTimeFormat.LongTimePattern = "";
            ci.NumberFormat.NumberDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture = ci;
            timer1 = new DispatcherTimer();
            // One-minute interval. Stopping it right away keeps it idle until a tariff is set or
            // tar_start gets a value.
            timer1.Interval = new TimeSpan(0, 1, 0);
            timer1.Tick += Timer1_Tick;
            timer1.Stop();

            szamlanyomtatasar = 0;

            // Vertical gradient from top to bottom; the two stops at 0.49999 and 0.5 make a hard
            // colour break at the midpoint.
            piroshatter.EndPoint = new Point(0.5, 1);
            piroshatter.StartPoint = new Point(0.5, 0);
            GradientStop gs0 = new GradientStop(Color.FromArgb(255, 254, 122, 156), 0.0);
            GradientStop gs1 = new GradientStop(Color.FromArgb(255, 205, 8, 60), 0.49999);
            GradientStop gs2 = new GradientStop(Color.FromArgb(255, 142, 19, 52), 0.50);
            GradientStop gs3 = new GradientStop(Color.FromArgb(255, 112, 9, 36), 1.00);
            piroshatter.GradientStops.Add(gs0);
            piroshatter.GradientStops.Add(gs1);
            piroshatter.GradientStops.Add(gs2);
            piroshatter.GradientStops.Add(gs3);


            aktiv = 0;
            // Subscribing right after creation makes every later add, remove or reset of a
            // modifier run modositovaltozas.
            modositok = new ObservableCollection<modositokgridtype>();
            modositok.CollectionChanged += modositovaltozas;


            syncfel = 0;
            kds_kiadva = 0;
            repohar = 0;
            jegy = 0;
            termekszerviz = 0;
            rkapcsid = null;
            // Runs last so the values from globals replace the field initialisers; because it is
            // virtual, an override runs before the derived constructor body.
            alappenzkerekbetolt();
        }

        /// <summary>
        /// Copies the rounding digit count and currency suffix from globals, and replaces kor with
        /// what globals.szava returns for it.
        /// </summary>
        public virtual void alappenzkerekbetolt()
        {
            alappenzkerek = globals.alappenzkerek;
            alappenznem = globals.alappenznem;
            kor = globals.szava("Kör");
        }
        public int repohar { get; set; }
        public int termekszerviz { get; set; }
        private int? tar_starte = null; //START VAGY STOP PL
        public int? tar_ido = null;
        public long termekid { get; set; }
        public int kds_kiadva { get; set; }
        public long termekkiszerelesid { get; set; }
        public long rendelesid { get; set; }
        public long afaid { get; set; }
        public double afa_ertek { get; set; }
        public long szulo { get;set; } //PL kovi szinten lévő menüsor szulo id-je
        public long fokat { get; set; } // kategoriaszint meghatarozoja
        public string termeknev { get; set; }
        /// <summary>
        /// When set and different from rendelesid, the line counts as a menu component: menutetele
        /// is true and darab and darabnyomtat return an empty string.
        /// </summary>
        public long? menu_id { get; set; }
        public double? kedvezmeny_szaz { get; set; }
        public long? kedvezmeny_id { get; set; }
        public ObservableCollection<modositokgridtype> modositok { get; set; }
        public double modositoosszeg
        {
            get
            {
                // For g and dkg, termekdarab is a weight, so the sum is spread per unit:
                // modositoosszege 300 with termekdarab 150 gives 2. With termekdarab 0 the double
                // division yields infinity, or NaN when the sum is also 0.
                if (kiszerelesnev == "g" || kiszerelesnev == "dkg") return modositoosszege / termekdarab;
                return modositoosszege;
            }
            set
            {
                modositoosszege = value;
                // The setter always raises notifications, even when the value is unchanged, so
                // each assignment below notifies every dependent property.
                OnPropertyChanged("modositonevek");
                OnPropertyChanged("termekarmod");
                OnPropertyChanged("autofizetendoosszeg");
                OnPropertyChanged("teljesarmod");
                OnPropertyChanged("termekarbov1");
                OnPropertyChanged("termekarbov2");
            }
        }
        public string extramodos
        {
            get
            {
                // Free text kept outside the modifier collection; modositovaltozas never touches
                // it, and modositonevek appends it to the built list.
                return extramodose;
            }
            set
            {
                extramodose = value;

                OnPropertyChanged("modositonevek");
                OnPropertyChanged("extramodos");
                // Fires korchange with old and new set to the same kor_szam, so listeners learn of
                // the change without any round change.
                if (korchange != null)
                {
                    korchangetype newitem = new korchangetype();
                    newitem.changeditem = this;
                    newitem.oldvalue = kor_szam;
                    newitem.newvalue = kor_szam;
                    korchange(newitem);
                }
            }
        }

        /// <summary>
        /// Newline-separated list of the modifiers that carry a charge or a non-zero weight,
        /// written by modositovaltozas.
        /// </summary>
        public string fizetosmodositonevek
        {
            get
            {
                return fizetosmodositoneveke;
            }
            set
            {
                fizetosmodositoneveke = value;
                OnPropertyChanged("fizetosmodositonevek");
            }
        }
        

        /// <summary>
        /// Called with real arguments by the collection and with e null by modositovaltozas2. An
        /// Add only appends the new items, and every other action, or a null e, rebuilds all totals
        /// from the whole collection.
        /// </summary>
        private void modositovaltozas(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An empty collection clears every derived string and total, which covers both a Reset
            // and removing the last modifier.
            if (modositok.Count == 0) { modositonevek = ""; modosito_mennyiseg_nevek = ""; modositoosszeg = 0; fizetosmodositonevek = "";termek_db_modos = 0; }
            else
            {
                // The Add path only processes the added items. It appends them to the existing
                // strings and adds to the existing sum and quantity instead of rebuilding, so an
                // insertion in the middle is listed at the end.
                if (e != null && e.Action == NotifyCollectionChangedAction.Add)
                {
                    // Starts from the current strings so the new items are appended. The weight of
                    // the new items is collected separately and added to termek_db_modos after the
                    // loop.
                    string modositonevekmaradék = modositoneveke;
                    string modosito_mennyiseg_nevekmaradék = modosito_mennyiseg_neveke;
                    string fizetosmodositonevekmaradék = fizetosmodositoneveke;
                    double termek_db_modosmaradék = 0;
                    // Walks only the inserted range, from NewStartingIndex to NewStartingIndex +
                    // NewItems.Count - 1.
                    for (int i = e.NewStartingIndex; i < e.NewStartingIndex + e.NewItems.Count; i++)
                    {
                        // Weighed modifiers (tipus 1) add darab × mennyiseg to the quantity
                        // offset. They are listed one per line with a sign, e.g. darab 2,
                        // mennyiseg 25, unit "g" gives "+50g (name)". A negative product prints
                        // with its own minus sign, and a zero prints as "0g" with no plus.
                        if (modositok[i].modosito_tipus == 1)
                        {
                            termek_db_modosmaradék += modositok[i].modosito_darab * modositok[i].modosito_mennyiseg;
                            if (modosito_mennyiseg_nevekmaradék != "") modosito_mennyiseg_nevekmaradék += "\n";
                            if (modositok[i].modosito_darab * modositok[i].modosito_mennyiseg > 0)
                            {
                                modosito_mennyiseg_nevekmaradék += "+" + (modositok[i].modosito_darab * modositok[i].modosito_mennyiseg).ToString() + kiszerelesnev + " (" + modositok[i].modosito_nev + ")";
                            }
                            else
                            {
                                modosito_mennyiseg_nevekmaradék += (modositok[i].modosito_darab * modositok[i].modosito_mennyiseg).ToString() + kiszerelesnev + " (" + modositok[i].modosito_nev + ")";
                            }            
                            // A zero net weight still shows in the quantity list but stays out of
                            // the charged list.
                            if (modositok[i].modosito_darab * modositok[i].modosito_mennyiseg != 0)
                            {
                                if (fizetosmodositonevekmaradék != "") fizetosmodositonevekmaradék += "\n";
                                fizetosmodositonevekmaradék += modositok[i].modosito_nev + " (" + (modositok[i].modosito_darab * modositok[i].modosito_mennyiseg).ToString() + " " + kiszerelesnev + ")";
                            }
                            // Subscribing once per instance makes later price or count edits on
                            // this modifier trigger a full rebuild through modositovaltozas2.
                            if (modositok[i].flag == 0)
                            {
                                modositok[i].PropertyChanged += modositovaltozas2;
                                modositok[i].flag = 1;
                            }
                        }
                        else
                        {
                            // Unit modifiers are listed as "name (darab x teljesar)", comma
                            // separated. For example, 2 × 150 adds "name (2x150)" and 300 to the
                            // sum.
                            if (modositonevekmaradék != "") modositonevekmaradék += ", ";
                            modositonevekmaradék += modositok[i].modosito_nev + " (" + modositok[i].modosito_darab.ToString() + "x" + modositok[i].modosito_teljesar.ToString() + ")";
                            // Goes through the modositoosszeg setter, so each modifier added
                            // raises the dependent price notifications again.
                            modositoosszeg = modositoosszege + modositok[i].modosito_darab * modositok[i].modosito_teljesar;
                            // Only modifiers with a non-zero teljesar enter the charged list.
                            if (modositok[i].modosito_teljesar != 0)
                            {
                                if (fizetosmodositonevekmaradék != "") fizetosmodositonevekmaradék += "\n";
                                fizetosmodositonevekmaradék += modositok[i].modosito_nev + " (" + modositok[i].modosito_darab.ToString() + "x" + modositok[i].modosito_teljesar.ToString() + ")";
                            }
                            if (modositok[i].flag == 0)
                            {
                                modositok[i].PropertyChanged += modositovaltozas2;
                                modositok[i].flag = 1;
                            }
                        }
                    }
                    // Assigning through the setters raises a modositonevek notification only when
                    // a string actually changed.
                    termek_db_modos += termek_db_modosmaradék;
                    modositonevek = modositonevekmaradék;
                    fizetosmodositonevek = fizetosmodositonevekmaradék;
                    modosito_mennyiseg_nevek = modosito_mennyiseg_nevekmaradék;
                }
                else
                {
                    // Full rebuild: every accumulator restarts empty. The sum is zeroed through
                    // the setter before the loop adds each unit modifier back.
                    string modositonevekmaradék = "";
                    string fizetosmodositonevekmaradék = "";
                    modositoosszeg = 0;
                    string modosito_mennyiseg_nevekmaradék = "";
                    double termek_db_modosmaradék = 0;
                    for (int i = 0; i < modositok.Count; i++)
                    {
                        if (modositok[i].modosito_tipus == 1)
                        {
                            termek_db_modosmaradék += modositok[i].modosito_darab * modositok[i].modosito_mennyiseg;
                            if (modosito_mennyiseg_nevekmaradék != "") modosito_mennyiseg_nevekmaradék += "\n";
                            if (modositok[i].modosito_darab * modositok[i].modosito_mennyiseg > 0)
                            {
                                modosito_mennyiseg_nevekmaradék += "+" + (modositok[i].modosito_darab * modositok[i].modosito_mennyiseg).ToString() + kiszerelesnev + " (" + modositok[i].modosito_nev + ")";
                            }
                            else
                            {
                                modosito_mennyiseg_nevekmaradék += (modositok[i].modosito_darab * modositok[i].modosito_mennyiseg).ToString() + kiszerelesnev + " (" + modositok[i].modosito_nev + ")";
                            }
                            if (modositok[i].flag == 0)
                            {
                                modositok[i].PropertyChanged += modositovaltozas2;
                                modositok[i].flag = 1;
                            }
                            if (modositok[i].modosito_darab * modositok[i].modosito_mennyiseg != 0)
                            {
                                if (fizetosmodositonevekmaradék != "") fizetosmodositonevekmaradék += "\n";
                                fizetosmodositonevekmaradék += modositok[i].modosito_nev + " (" + (modositok[i].modosito_darab * modositok[i].modosito_mennyiseg).ToString() + " " + kiszerelesnev + ")";
                            }
                        }
                        else
                        {
                            if (modositonevekmaradék != "") modositonevekmaradék += ", ";
                            modositonevekmaradék += modositok[i].modosito_nev + " (" + modositok[i].modosito_darab.ToString() + "x" + modositok[i].modosito_teljesar.ToString() + ")";
                            if (modositok[i].modosito_teljesar != 0)
                            {
                                if (fizetosmodositonevekmaradék != "") fizetosmodositonevekmaradék += "\n";
                                fizetosmodositonevekmaradék += modositok[i].modosito_nev + " (" + modositok[i].modosito_darab.ToString() + "x" + modositok[i].modosito_teljesar.ToString() + ")";
                            }
                            
                            modositoosszeg = modositoosszege + modositok[i].modosito_darab * modositok[i].modosito_teljesar;
                            if (modositok[i].flag == 0)
                            {
                                modositok[i].PropertyChanged += modositovaltozas2;
                                modositok[i].flag = 1;
                            }
                        }
                    }
                    // Assigned rather than added, unlike the Add path, because every modifier has
                    // just been counted.
                    termek_db_modos = termek_db_modosmaradék;
                    fizetosmodositonevek = fizetosmodositonevekmaradék;
                    modositonevek = modositonevekmaradék;
                    modosito_mennyiseg_nevek = modosito_mennyiseg_nevekmaradék;
                }
            }
        }
        /// <summary>
        /// Any notified modifier change triggers a full rebuild; the null event argument selects
        /// the rebuild branch in modositovaltozas.
        /// </summary>
        private void modositovaltozas2(object sender, PropertyChangedEventArgs e)
        {
            modositovaltozas(this, null);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        
        public int drs { get; set; }
        public long? rkapcsid { get; set; }
        public double drsar
        {
            get
            {
                // Maps drs 0 to 0 and 1 to 50; any other value gives 70.
                if (drs == 0) return 0;
                if (drs == 1) return 50;
                return 70;
            }
        }
        public double termekarmod_kerek
        {
            get
            {
                // Rounds to two more digits than the currency precision, halves away from zero;
                // with alappenzkerek 0, 12.345 becomes 12.35.
                return Math.Round(termekarmod, alappenzkerek + 2, MidpointRounding.AwayFromZero);
            }
        }
        public double szervizdijment { get; set; }

        public double termekarmod
        {
            get
            {
                double szorzo = 1;
                // The discount factor applies only to the modifier sum, not to termekar. With 20
                // percent the factor is 0.8, so termekar 1000 and modifiers 300 give 1000 + 240 =
                // 1240. A null or zero discount leaves the factor at 1.
                if (kedvezmenyszazalek != null && kedvezmenyszazalek != 0) szorzo = 1 - kedvezmenyszazalek.Value / 100;
                return Math.Round(termekar + modositoosszeg * szorzo, alappenzkerek + 10, MidpointRounding.AwayFromZero); // százalékosan kerül levonásra, úgyhogy itt meg kell szorozni
            }
        }
        /// <summary>
        /// Writing this public field directly skips the notifications that the kedvezmenyszazalek
        /// setter raises.
        /// </summary>
        public double? kedvezmenyszazaleke = null;
        public double? kedvezmenyszazalek
        {
            get
            {
                return kedvezmenyszazaleke;
            }
            set
            {
                kedvezmenyszazaleke = value;
                OnPropertyChanged("teljesarmod");
                OnPropertyChanged("termekarmod");
                OnPropertyChanged("autofizetendoosszeg");
                OnPropertyChanged("termekarbov1");
                OnPropertyChanged("termekarbov2");
                OnPropertyChanged("modositoosszeg");
            }
        }
        public bool menutetele
        {
            get
            {
                // A line whose menu_id equals its own rendelesid is not treated as a menu
                // component, only lines pointing to another id are.
                if (menu_id != null && menu_id != rendelesid) 
                    return true;
                return false;
            }
        }
        public double teljesarmod
        {
            get
            {
                // Undiscounted counterpart of termekarmod: teljesar plus the full modifier sum.
                return Math.Round(teljesar + modositoosszeg, alappenzkerek + 10, MidpointRounding.AwayFromZero);
            }
        }
        public SolidColorBrush bovitettbetuszin
        {
            get
            {
                // Without a tariff the text is white when active and black otherwise. A tariffed
                // item uses the same colours while running (tar_start set) and salmon or red while
                // stopped.
                if (tarifa == null || tarifa == "")
                {
                    if (aktiv == 1)
                    {
                        return Brushes.White;
                    }
                    return Brushes.Black;
                }
                else
                {
                    if (tar_start != null)
                    {
                        if (aktiv == 1) return Brushes.White;
                        return Brushes.Black;
                    }
                    else
                    {
                        if (aktiv == 1) return Brushes.LightSalmon;
                        return Brushes.Red;
                    }
                }
            }
        }
        public int elvitelese = 0;
        public int elviteles
        {
            get
            {
                return elvitelese;
            }
            set
            {
                elvitelese = value;
                OnPropertyChanged("elvitelstr");
            }
        }
        private string tarifae = "";
        public string tarifa
        {
            get
            {
                return tarifae;
            }
            set
            {
                tarifae = value;
                // A null or empty tariff leaves the tar_ values and the timer state as they were.
                if (tarifae != null && tarifae != "")
                {
                    try
                    {
                        // Needs at least four numeric parts parsed with the current culture; e.g.
                        // "100,10,15,200" gives tar_alap 100, tar_kezd 10, tar_idokoz 15, tar_ar
                        // 200.
                        tar_alap = Convert.ToDouble(tarifa.Split(',')[0]);
                        tar_kezd = Convert.ToDouble(tarifa.Split(',')[1]);
                        tar_idokoz = Convert.ToDouble(tarifa.Split(',')[2]);
                        tar_ar = Convert.ToDouble(tarifa.Split(',')[3]);

                        // One immediate tick before starting lets the display update without
                        // waiting a minute. A missing or non-numeric part throws first, so the
                        // timer is not started and the error goes to hiba.
                        Timer1_Tick(this, null);
                        timer1.Start();
                    }
                    catch (Exception x)
                    {
                        hiba(x.Message + x.StackTrace);
                    }

                    OnPropertyChanged("bovitettbetuszin");
                }
            }
        }
        /// <summary>
        /// Virtual error sink that forwards to globals.hiba; the tariff parser reports through it.
        /// </summary>
        public virtual void hiba(string hiba)
        {
            globals.hiba(hiba);
        }
        /// <summary>
        /// Empty in this class, so the timer and the tariff and tar_start setters only have an
        /// effect through an override.
        /// </summary>
        public virtual void Timer1_Tick(object sender, EventArgs e)
        {

        }
        public int nyomt { get; set; }
        public int? tar_start
        {
            get
            {
                return tar_starte;
            }
            set
            {
                // Only a real change acts. Setting null ticks once more and then stops the timer,
                // and only when a tariff is set. Any non-null value starts the timer and ticks at
                // once.
                if (value != tar_starte)
                {

                    tar_starte = value;
                    if (value == null)
                    {
                        if (tarifa != null && tarifa != "") { Timer1_Tick(this, null); timer1.Stop(); }
                    }
                    else { timer1.Start(); Timer1_Tick(this, null); }
                    OnPropertyChanged("bovitettbetuszin");
                    OnPropertyChanged("termeknev_teljes");
                }
            }
        }
        public long userid { get; set; }
        public long felutesiido { get; set; }
        public DateTime rendelesiido { get; set; }
        public string rendelesidobov {
            get
            {
                // Orders from today show only HH:mm; older ones add month and day in front.
                if (rendelesiido.Date == DateTime.Now.Date)
                {
                    return rendelesiido.ToString("HH:mm");
                }
                else
                {
                    return rendelesiido.ToString("MM.dd HH:mm");
                }
            }
        }

        
        public string termekarbov1 {
            get
            {
                // Uses Math.Round's default midpoint rule (to even) at two digits beyond the
                // currency precision, and the culture's number formatting.
                return Math.Round(teljesarmod, alappenzkerek + 2).ToString() + alappenznem;
            }
        }
        public string termekarbov2
        {
            get
            {
                // Empty when discounted and full prices agree at display precision. Otherwise it
                // shows the signed difference: 1240 against 1300 shows "-60" plus the currency
                // suffix.
                if (Math.Round(termekarmod, alappenzkerek + 2) == Math.Round(teljesarmod, alappenzkerek + 2)) return "";
                return Math.Round(termekarmod - teljesarmod, alappenzkerek + 2).ToString() + alappenznem;
            }
        }
        
        public string modositonevek
        {
            get
            {
                // Builds the quantity lines first, then the unit list on a new line, then
                // extramodos. extramodos follows a comma when a unit list exists, e.g. "+50g (a)"
                // with units "b (1x100)" and extra "hot" gives "+50g (a)\nb (1x100), hot".
                string modositonevsor = modosito_mennyiseg_neveke;
                if (modositoneveke != "" || (extramodos != "" && modositonevsor != "")) modositonevsor += "\n";
                if (modositoneveke != "")
                {
                    modositonevsor += modositoneveke;
                }
                if (extramodos != "" && modositoneveke != "") modositonevsor += ", " + extramodos;
                else
                {
                    modositonevsor += extramodos;
                }
                return modositonevsor;
            }
            set
            {
                if (modositoneveke != value)
                {
                    modositoneveke = value;
                    OnPropertyChanged("modositonevek");
                }
            }
        }
        public string modosito_mennyiseg_nevek
        {
            get
            {
                return modosito_mennyiseg_neveke;
            }
            set
            {
                if (modosito_mennyiseg_neveke != value)
                {
                    modosito_mennyiseg_neveke = value;
                    OnPropertyChanged("modositonevek");
                }
            }
        }
        public string darab
        {
            get
            {
                // rendelesid -1, -2 and -3, and menu components, show no count. Otherwise the
                // weighed offset is removed: 200 ordered with +50 from modifiers shows "150x".
                if (rendelesid == -1 || rendelesid == -2 || rendelesid == -3) return "";
                if (menu_id != null && menu_id != rendelesid) return "";
                return Math.Round(termekdarab - termek_db_modos, 3).ToString() + "x"; 
            }
        }
        public string darabnyomtat
        {
            get
            {
                if (rendelesid == -1 || rendelesid == -2 || rendelesid == -3) return "";
                if (menu_id != null && menu_id != rendelesid) return "";
                // Printed count keeps the full termekdarab, without subtracting the
                // weighed-modifier offset.
                return Math.Round(termekdarab, 3).ToString() + "x";
            }
        }
        public string termeknev_teljes
        {
            get
            {
                if (tarifa == null || tarifa == "")
                {
                    return termeknev_teljese;
                }
                else
                {
                    // Tariffed items carry a STOP! or START! suffix, chosen by whether tar_start
                    // is null.
                    if (tar_start == null) return termeknev_teljese + " STOP!";
                    else return termeknev_teljese + " START!";
                }
            }
            set
            {
                if (termeknev_teljese != value)
                {
                    termeknev_teljese = value;
                    OnPropertyChanged("termeknev_teljes");
                }
            }
        }
        public string kiszerelesnev 
        { 
            get
            {
                return kiszerelesneve;
            }
            set
            {
                kiszerelesneve = value;
                OnPropertyChanged("kiszerelesnev");
                // Notified because the modositoosszeg getter divides by termekdarab only for the g
                // and dkg units.
                OnPropertyChanged("modositoosszeg");
            }
        }
        public double termekdarabfelütött { 
            get
            {
                // Same number as darab shows, but unrounded and as a double.
                return termekdarabe - termek_db_modos;
            }
        }
        public double termekdarab {
            get
            {
                return termekdarabe;
            }
            set
            {
                if (termekdarabe != value)
                {
                    termekdarabe = value;
                    OnPropertyChanged("termekdarab");
                    // autofizetendoosszeg multiplies by termekdarab, so it must be refreshed
                    // together with the count.
                    OnPropertyChanged("autofizetendoosszeg");
                    OnPropertyChanged("darab");
                }
            }
        }
        public double termek_db_modos
        {
            get
            {
                return termek_db_modose;
            }
            set
            {
                if (termek_db_modose != value)
                {
                    termek_db_modose = value;
                    OnPropertyChanged("darab");
                }
            }
        }
        public double termekar {
            get
            {
                return termekare;
            }
            set
            {
                if (termekare != value)
                {
                    termekare = value;
                    OnPropertyChanged("termekar");
                    // termekarmod, autofizetendoosszeg and termekarbov2 all derive from termekar;
                    // termekarbov1 does not, so it is not raised here.
                    OnPropertyChanged("termekarmod");
                    OnPropertyChanged("autofizetendoosszeg");
                    OnPropertyChanged("termekarbov2");
                }
            }
        }
        public SolidColorBrush sorszin
        {
            get
            {
                return sorszine;
            }
            set
            {
                if (sorszine != value)
                {
                    sorszine = value;
                    OnPropertyChanged("sorszin");
                }
            }
        }
        public double teljesar { get; set; }
        public string fizetendoosszeg { get; set; }
        private int aktive { get; set; } // A RENDELŐFELÜLETEN EGY ELEM TUD AKTIV LENNI
        public int aktiv {
            get
            {
                return aktive;
            }
            set
            {
                if (aktive != value)
                {
                    aktive = value;
                    OnPropertyChanged("aktiv");
                    OnPropertyChanged("bovitettbetuszin");
                }
            }
        }
        public double autofizetendoosszeg
        {
            get
            {
                // Line total rounded to currency precision with the default to-even midpoint rule,
                // e.g. termekarmod 1240 × termekdarab 2 gives 2480.
                return Math.Round(termekarmod * termekdarab, alappenzkerek);
            }
        }
        public string usernev { get; set; }
        private int kor_szame { get; set; } // RENDELÉSEKNÉL LÉVŐ KÖRÖKNÉL VAN CSAK HASZNÁLVA
        public int kor_szam
        {
            get
            {
                return kor_szame;
            }
            set
            {
                if (kor_szame != value)
                {
                    // The old value is kept before the overwrite so the korchangetype passed to
                    // korchange carries both round numbers.
                    int oldvalue = kor_szame;
                    int newvalue = value;
                    kor_szame = value;
                    OnPropertyChanged("kor_szam");
                    OnPropertyChanged("kornormal");
                    OnPropertyChanged("kornormalsor");
                    if (korchange != null)
                    {
                        korchangetype newitem = new korchangetype();
                        newitem.changeditem = this;
                        newitem.oldvalue = oldvalue;
                        newitem.newvalue = newvalue;
                        korchange(newitem);
                    }
                }
            }
        }
        public int kornormal
        {
            get
            {
                // Splits rounds into two rows: values below 9 map to kor_szam + 1 on row 0, and 9
                // and above map to kor_szam - 9 on row 1. For example, 0 gives 1 on row 0, 12
                // gives 3 on row 1, and -1 gives 0 on row 0.
                if (kor_szam < 9) {
                    return kor_szam + 1;
                }
                return kor_szam + 1 - 10;
            }
        }
        public int kornormalsor
        {
            get
            {
                if (kor_szam < 9)
                {
                    return 0;
                }
                return 1;
            }
        }
        public string kor_szambov
        {
            get
            {
                // Round -1 shows "-"; any other value shows as "n. " followed by the localised
                // round word.
                if (kor_szam == -1) return "-";
                else
                {
                    return kor_szam.ToString() + ". "+ kor;
                }
            }
        }
        public int jegy { get; set; }
        /// <summary>
        /// korchange passes a korchangetype object in the sender parameter, not the item itself.
        /// </summary>
        public delegate void korch(object sender);
        public event korch korchange;
    }
    /// <summary>
    /// Payload for korchange: the changed item with its previous and current round number, which
    /// are equal when the trigger was extramodos.
    /// </summary>
    public class korchangetype
    {
        public termekgridtyp_alap changeditem { get; set; }
        public int oldvalue { get; set; }
        public int newvalue { get; set; }

        public korchangetype()
        {
            
        }

    }

}
