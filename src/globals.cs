using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Documents;

namespace tableload
{
    public static class globals
    {
        public static int alapbontas = 2;
        /// <summary>
        /// Set back to 0 by init. The tax routines below take their own aktszerviz argument and
        /// treat it as a percentage, dividing it by 100.
        /// </summary>
        public static double aktszerviz = 0;

        public static long asztalrendelesid=-1;
        public static long userid = -1;
        public static long akthelyszin = 1;
        public static long aktmunkanap = -1;
        public static double? euroar = null;
        /// <summary>
        /// Number of decimal digits that money amounts are rounded to. get_afalist_uj passes this
        /// static value on to afabontas, and kedvezmenycheck rounds discounted prices to two digits
        /// more than this.
        /// </summary>
        public static int alappenzkerek = 0;
        /// <summary>
        /// Opened afresh by the aktkedvezmeny and vip_aktkedvezmeny setters each time they are
        /// given a value other than -1, so it must hold a valid MySQL connection string before
        /// either setter is used.
        /// </summary>
        public static string myConnectionString = "";
        /// <summary>
        /// Carries a leading space. The get_afalist methods take their own alappenznem argument and
        /// compare it after Trim() to "Ft", so a value in this form still matches there.
        /// </summary>
        public static string alappenznem = " Ft";
        /// <summary>
        /// fruigloginsert takes the next fruitlog id from this object and increments its counter,
        /// so it must be assigned before any log row is written.
        /// </summary>
        public static forgalommezoktype forgalommezok;
        /// <summary>
        /// Maps a category id to a discount percent for the current discount. The aktkedvezmeny
        /// setter replaces the whole dictionary rather than filling this instance, so code that
        /// keeps a reference to the old map will not see the new entries.
        /// </summary>
        public static Dictionary<long, double> kedvezmeny_kategoria = new Dictionary<long, double>();
        /// <summary>
        /// Same shape as kedvezmeny_kategoria, filled by the vip_aktkedvezmeny setter.
        /// kedvezmenycheck reads both maps and applies whichever discount gives the lower price.
        /// </summary>
        public static Dictionary<long, double> vip_kedvezmeny_kategoria = new Dictionary<long, double>();
      

        /// <summary>
        /// Backing field of aktkedvezmeny; -1 means no discount is selected, and the setter then
        /// leaves the map empty.
        /// </summary>
        private static long aktkedvezmenye = -1;
        /// <summary>
        /// Backing field of vip_aktkedvezmeny; -1 means none. The setter also falls back to -1 when
        /// the given id has no valid kedvezmeny row.
        /// </summary>
        private static long vip_aktkedvezmenye = -1;
        /// <summary>
        /// Resets per-order state. It writes the backing field directly rather than the property,
        /// so no database query runs, and it clears the two maps in place. vip_aktkedvezmenye keeps
        /// its value.
        /// </summary>
        public static void init()
        {
            aktkedvezmenye = -1;
           
            aktszerviz = 0;
                kedvezmeny_kategoria.Clear();
            vip_kedvezmeny_kategoria.Clear();
        }
        /// <summary>
        /// Receives every message passed to hiba. While it is null, hiba catches the resulting
        /// exception and the message is dropped.
        /// </summary>
        public static asztalfeltolt asztalfeltolt = null;
        /// <summary>
        /// Minutes since local midnight: at 14:35 this gives 14 * 60 + 35 = 875. The range is 0 to
        /// 1439.
        /// </summary>
        public static int curperc()
        {
            var now = curtim();
            return now.Hour * 60 + now.Minute;
        }
       
        /// <summary>
        /// Local wall-clock time. curperc reads the time through this method, so both use the same
        /// clock.
        /// </summary>
        public static DateTime curtim()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Zero-padded 24-hour text in the year-month-day hour:minute:second layout that MySQL
        /// accepts as a DATETIME literal. Fixed HH avoids the AM/PM form that the current culture
        /// might otherwise give.
        /// </summary>
        public static string curtime()

        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
        /// <summary>
        /// Extension method that returns at most hossz characters. A shorter string comes back
        /// unchanged; an equal or longer one is cut to its first hossz characters. A null string
        /// throws, and a negative hossz throws ArgumentOutOfRangeException from Substring.
        /// </summary>
        public static string Subs(this string str, int hossz)
        {
            if (str.Length < hossz) return str;
            return str.Substring(0,hossz);
        }
        /// <summary>
        /// Shorthand for the main afabontas with tipus 0, which groups by afaid as well as by rate
        /// and leaves the afanev names for the caller to fill in.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<afabonttype> afabontas(termekgridtype_alap fizetgrid, double aktszerviz,double? szervizdij_total, int alappenzkerek, string szernev, string szervizafaa)
        {
          
            return afabontas(fizetgrid, aktszerviz, szervizdij_total, 0, alappenzkerek, szernev, szervizafaa);
        }
        /// <summary>
        /// Runs afabontas on the grid and then, for tipus 0, names each product bucket from the afa
        /// table. It appends one text line per bucket to afabontass, separated by CRLF, and adds an
        /// optional extra fee line at a fixed 27 percent. Existing text in afabontass is kept and
        /// extended. On any exception it reports through hiba and returns null.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<afabonttype> get_afalist_uj(MySql.Data.MySqlClient.MySqlConnection DB2, termekgridtype_alap fizetgrid, double aktszerviz, double? szervizdij_total, int tipus, ref string afabontass, double futardijbrutto, string szernev, string szervizafaa, string futardijmegnevezes)
        {
            try
            {
                System.Collections.ObjectModel.ObservableCollection<afabonttype> afabontas_list = afabontas(fizetgrid, aktszerviz, szervizdij_total, tipus, alappenzkerek, szernev, szervizafaa);
                // Only tipus 0 needs the lookup: with tipus 1, afabontas has already named each
                // bucket "N%" and set afaid to 0.
                if (tipus == 0)
                    for (int i = 0; i < afabontas_list.Count; i++)
                    {
                        // Service rows (szervizdije 1) already carry a name built from szernev, so
                        // only product rows are named from the table.
                        if (afabontas_list[i].szervizdije == 0)
                        {
                            // afaid is numeric, so its ToString text can be placed straight into
                            // the statement.
                            string stm = "SELECT afa_nev FROM afa WHERE afaid = " + afabontas_list[i].afaid.ToString();
                            using (MySqlCommand print_cmd = new MySqlCommand(stm, DB2))
                            {
                                using (MySqlDataReader print_rdr = print_cmd.ExecuteReader())
                                {

                                    // If the query returns several rows, the last one sets the
                                    // name; if it returns none, the bucket keeps whatever afanev
                                    // afabontas gave it.
                                    while (print_rdr.Read())
                                    {
                                        // The stored name goes through ekezetconvert_tableload,
                                        // which reads its UTF-8 bytes back out of Windows-1252
                                        // text, and the rate is added in brackets, e.g. "name
                                        // (27%)".
                                        afabontas_list[i].afanev = globals.ekezetconvert_tableload(print_rdr["afa_nev"].ToString()) + " (" + afabontas_list[i].afa_ertek.ToString() + "%)";
                                    }
                                }
                            }
                        }
                    }
                // Every bucket, service rows included, becomes one line of the form
                // name~~netto~afa~brutto; the field between the two tildes is empty. The name is
                // turned back into Windows-1252 text with ekezetconvert_vissza_tableload.
                for (int i = 0; i < afabontas_list.Count; i++)
                {
                    if (afabontass != "")
                        afabontass += "\r\n";
                    afabontass += globals.ekezetconvert_vissza_tableload(afabontas_list[i].afanev) + "~~" + afabontas_list[i].netto.ToString() + "~" + afabontas_list[i].afa.ToString() + "~" + afabontas_list[i].brutto.ToString();
                }
                // The fee is not part of the grid, so it is added after the other buckets and its
                // numbers come straight from futardijbrutto.
                if (futardijbrutto != 0)
                {
                    // szervizdije 2 keeps the fee apart from product rows (0) and service rows
                    // (1), so the naming loop above and the service split in afabontas never touch
                    // it.
                    afabonttype elem = new afabonttype(szernev);
                    elem.szervizdije = 2;
                    elem.afa_ertek = 27;
                    // Dividing by 1.27 is brutto / (1 + 27 / 100): 1270 gives netto 1000 and afa
                    // 270. This Math.Round overload rounds midpoints to even, unlike the
                    // AwayFromZero rounding used elsewhere in this file.
                    double netto = System.Math.Round(futardijbrutto / 1.27, alappenzkerek);
                    elem.afanev = futardijmegnevezes;
                    elem.brutto = futardijbrutto;
                    elem.netto = netto;
                    elem.afa = futardijbrutto - netto;
                    afabontas_list.Add(elem);
                    if (afabontass != "")
                        afabontass += "\r\n";
                    afabontass += globals.ekezetconvert_vissza_tableload(futardijmegnevezes) + "~~" + netto.ToString() + "~" + (futardijbrutto - netto).ToString() + "~" + futardijbrutto.ToString();

                }
                return afabontas_list;
            }
            catch (Exception hiba)
            { globals.hiba(hiba.Message + hiba.StackTrace); }
            // Reached only after an exception, so callers have to handle a null list.
            return null;

        }
        /// <summary>
        /// Builds gross (brutto) amounts per tax bucket from fizetgrid.termekek, adds
        /// service-charge rows, and finally derives netto and afa for every row. afabontas_list
        /// sums paid prices (termekarmod); teljesafabontas_list sums full prices (teljesarmod) and
        /// serves only as fallback weights for the service split. tipus 0 keys buckets by afaid,
        /// rate and drs; tipus 1 keys them by rate and drs alone. A menu header row (menu_id equal
        /// to its own rendelesid) spreads its price over its component rows. Returns null after
        /// reporting an exception.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<afabonttype> afabontas(termekgridtype_alap fizetgrid, double aktszerviz, double? szervizdij_total, int tipus, int alappenzkerek, string szernev, string szervizafaa)
        {
            try
            {
                System.Collections.ObjectModel.ObservableCollection<afabonttype> afabontas_list = new System.Collections.ObjectModel.ObservableCollection<afabonttype>();
                System.Collections.ObjectModel.ObservableCollection<afabonttype> teljesafabontas_list = new System.Collections.ObjectModel.ObservableCollection<afabonttype>();
                // One menuarany per menu header, built before the main pass so that each component
                // can find its menu's totals and running remainders.
                List<menuarany> menuk = new List<menuarany>();
                for (int i = 0; i < fizetgrid.termekek.Count; i++)
                {
                    // A row is a menu header when its menu_id points at itself; components carry
                    // the header's id in menu_id.
                    if (fizetgrid.termekek[i].menu_id != null && fizetgrid.termekek[i].menu_id == fizetgrid.termekek[i].rendelesid)
                    {
                        menuarany ujelem = new menuarany();

                        ujelem.menu_id = (fizetgrid.termekek[i].menu_id).Value;
                        // The header's quantity later multiplies every component's share, because
                        // component shares are worked out per single menu.
                        ujelem.menudarabszam = fizetgrid.termekek[i].termekdarab;
                        ujelem.menufizetendoosszeg = Math.Round(fizetgrid.termekek[i].termekarmod, alappenzkerek, MidpointRounding.AwayFromZero);
                        ujelem.menuteljesar = Math.Round(fizetgrid.termekek[i].teljesarmod, alappenzkerek, MidpointRounding.AwayFromZero);
                        // Counts the header's components, sums their full prices and records the
                        // index of the last one. The i != j test keeps the header out of its own
                        // count.
                        for (int j = 0; j < fizetgrid.termekek.Count; j++)
                        {
                            if (fizetgrid.termekek[i].menu_id == fizetgrid.termekek[j].menu_id && i != j)
                            {
                                ujelem.menutetelekszama += 1;
                                ujelem.menutetelekosszege += fizetgrid.termekek[j].teljesarmod;
                                ujelem.utolsoelem = j;
                            }

                        }
                        menuk.Add(ujelem);
                    }
                }
                // A given szervizdij_total is used as the service amount as it is; the per-item
                // accruals below run only when it is null.
                double szervizdijfizetendo = 0; if (szervizdij_total != null) szervizdijfizetendo = szervizdij_total.Value;
                for (int i = 0; i < fizetgrid.termekek.Count; i++)
                {
                    // letezik becomes 1 for a menu header without components, which is then priced
                    // like an ordinary item. A header that has components matches neither branch
                    // below and adds nothing itself, since its price reaches the buckets through
                    // its components.
                    int letezik = 0;
                    if (fizetgrid.termekek[i].menu_id != null && fizetgrid.termekek[i].menu_id == fizetgrid.termekek[i].rendelesid)
                    {

                        for (int j = 0; j < menuk.Count; j++)
                        {
                            if (menuk[j].menu_id == fizetgrid.termekek[i].menu_id)
                            {
                                if (menuk[j].menutetelekszama == 0)
                                    letezik = 1;
                            }
                        }

                    }

                    if (fizetgrid.termekek[i].menu_id == null || letezik == 1)
                    {
                        // Service accrues only on items with a positive paid price and
                        // termekszerviz 0. Example: paid 1000, quantity 2, aktszerviz 12 gives
                        // round(2000) * 12 / 100 = 240.
                        if (fizetgrid.termekek[i].termekarmod > 0 && fizetgrid.termekek[i].termekszerviz == 0 && szervizdij_total == null)
                            szervizdijfizetendo += Math.Round((fizetgrid.termekek[i].termekarmod * fizetgrid.termekek[i].termekdarab), alappenzkerek, MidpointRounding.AwayFromZero) * aktszerviz / 100;
                        int van = 0;
                        // Adds the item to a matching bucket. With tipus 1 afaid is left out of
                        // the match, so items of different afaid but the same rate and drs share
                        // one bucket.
                        for (int j = 0; j < afabontas_list.Count; j++)
                        {
                            if ((afabontas_list[j].afaid == fizetgrid.termekek[i].afaid && afabontas_list[j].afa_ertek == fizetgrid.termekek[i].afa_ertek && afabontas_list[j].szervizdije == 0
                                && afabontas_list[j].drse == fizetgrid.termekek[i].drs && tipus == 0) || (afabontas_list[j].afa_ertek == fizetgrid.termekek[i].afa_ertek && afabontas_list[j].szervizdije == 0 && afabontas_list[j].drse == fizetgrid.termekek[i].drs && tipus == 1))
                            {
                                van = 1;
                                afabontas_list[j].brutto += Math.Round(fizetgrid.termekek[i].termekarmod * fizetgrid.termekek[i].termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                            }
                        }
                        // Mirrors the bucket search for full prices. Only van from the paid-price
                        // search decides below whether new entries are created, for both lists.
                        for (int j = 0; j < teljesafabontas_list.Count; j++)
                        {
                            if ((teljesafabontas_list[j].afaid == fizetgrid.termekek[i].afaid && teljesafabontas_list[j].afa_ertek == fizetgrid.termekek[i].afa_ertek
                                && teljesafabontas_list[j].szervizdije == 0 && teljesafabontas_list[j].drse == fizetgrid.termekek[i].drs && tipus == 0)
                                ||
                                (teljesafabontas_list[j].afa_ertek == fizetgrid.termekek[i].afa_ertek && teljesafabontas_list[j].szervizdije == 0 && teljesafabontas_list[j].drse == fizetgrid.termekek[i].drs && tipus == 1))
                            {
                                teljesafabontas_list[j].brutto += Math.Round(fizetgrid.termekek[i].teljesarmod * fizetgrid.termekek[i].termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);

                            }
                        }
                        // No matching paid-price bucket, so one entry is opened in each list for
                        // this item.
                        if (van == 0)
                        {
                            afabonttype uj = new afabonttype(szernev);
                            uj.szervizdije = 0;
                            uj.brutto = Math.Round(fizetgrid.termekek[i].termekarmod * fizetgrid.termekek[i].termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                            uj.afa_ertek = fizetgrid.termekek[i].afa_ertek;
                            uj.drse = fizetgrid.termekek[i].drs;
                            // tipus 0 keeps afaid so that get_afalist_uj can name the bucket
                            // later; tipus 1 names it by rate at once and sets afaid to 0 to match
                            // its rate-only grouping.
                            if (tipus == 0)
                                uj.afaid = fizetgrid.termekek[i].afaid;
                            else if (tipus == 1)
                            { uj.afanev = uj.afa_ertek.ToString() + "%"; uj.afaid = 0; }
                            // A zero amount opens no bucket; the next item with the same key
                            // searches again and can open it then.
                            if (uj.brutto != 0)
                            {
                                afabontas_list.Add(uj);
                            }
                            uj = new afabonttype(szernev);
                            uj.szervizdije = 0;
                            uj.brutto = Math.Round(fizetgrid.termekek[i].teljesarmod * fizetgrid.termekek[i].termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                            uj.afa_ertek = fizetgrid.termekek[i].afa_ertek;
                            uj.drse = fizetgrid.termekek[i].drs;
                            // The full-price entry keeps afaid for both tipus values; only its
                            // rate and drs are compared when tipus is 1.
                            uj.afaid = fizetgrid.termekek[i].afaid;

                            if (uj.brutto != 0)
                            {
                                teljesafabontas_list.Add(uj);
                            }

                        }
                    }
                    else
                    if (fizetgrid.termekek[i].menu_id != fizetgrid.termekek[i].rendelesid)
                    {
                        // Looks up this component's menu; if several menuarany entries had the
                        // same id, the last one found is used.
                        menuarany aktmenu = null;
                        for (int j = 0; j < menuk.Count; j++)
                        { if (menuk[j].menu_id == fizetgrid.termekek[i].menu_id) aktmenu = menuk[j]; }
                        double fizetett_osszeg = 0;
                        double eredeti_osszeg = 0;
                        // The last component takes whatever is left of the menu's full price, so
                        // the shares add up exactly. Example: menu 1000, components 400 and 200:
                        // the first gets round(400 * 1000/600) = 667 and the last gets 1000 - 667
                        // = 333. Shares are rounded to whole units whatever alappenzkerek is.
                        if (aktmenu.utolsoelem == i)
                        {
                            eredeti_osszeg = Math.Round(aktmenu.menuteljesar - aktmenu.eddigfelhasznalt_teljes, 0, MidpointRounding.AwayFromZero);
                            aktmenu.eddigfelhasznalt_teljes += eredeti_osszeg;
                        }
                        else
                        if (aktmenu.menutetelekosszege != 0 && aktmenu.menuteljesar != 0)
                        {
                            // The ratio of the menu price to the sum of its components' prices
                            // scales each component's own full price.
                            double szazalek = Math.Abs(aktmenu.menuteljesar / aktmenu.menutetelekosszege);
                            eredeti_osszeg = Math.Round(fizetgrid.termekek[i].teljesarmod * szazalek, 0, MidpointRounding.AwayFromZero);
                            aktmenu.eddigfelhasznalt_teljes += eredeti_osszeg;
                        }
                        else
                        if (aktmenu.menutetelekosszege == 0 && aktmenu.menuteljesar != 0 && aktmenu.menutetelekszama != 0)
                        {
                            eredeti_osszeg = Math.Round(aktmenu.menuteljesar / aktmenu.menutetelekszama, 0, MidpointRounding.AwayFromZero);
                            aktmenu.eddigfelhasznalt_teljes += eredeti_osszeg;
                        }

                        // The paid amount is split the same way, but still weighted by the
                        // components' full prices (menutetelekosszege). Example: menu paid 900,
                        // components 400 and 200: 900/600 = 1.5 gives 600, and the last gets 900 -
                        // 600 = 300.
                        if (aktmenu.utolsoelem == i)
                        {
                            fizetett_osszeg = Math.Round(aktmenu.menufizetendoosszeg - aktmenu.eddigfelhasznalt, 0, MidpointRounding.AwayFromZero);
                            aktmenu.eddigfelhasznalt += fizetett_osszeg;
                        }
                        else
                        if (aktmenu.menutetelekosszege != 0 && aktmenu.menufizetendoosszeg != 0)
                        {
                            double szazalek = Math.Abs(aktmenu.menufizetendoosszeg / aktmenu.menutetelekosszege);
                            fizetett_osszeg = Math.Round(fizetgrid.termekek[i].teljesarmod * szazalek, 0, MidpointRounding.AwayFromZero);
                            aktmenu.eddigfelhasznalt += fizetett_osszeg;
                        }
                        else
                        if (aktmenu.menutetelekosszege == 0 && aktmenu.menufizetendoosszeg != 0 && aktmenu.menutetelekszama != 0)
                        {

                            fizetett_osszeg = Math.Round(aktmenu.menufizetendoosszeg / aktmenu.menutetelekszama, 0, MidpointRounding.AwayFromZero);
                            aktmenu.eddigfelhasznalt += fizetett_osszeg;
                        }

                        // Service on a component is charged on its paid share times the menu
                        // quantity, which is rounded to 3 decimals first.
                        if (fizetett_osszeg > 0 && szervizdij_total==null)
                            szervizdijfizetendo += Math.Round(fizetett_osszeg * Math.Round(aktmenu.menudarabszam, 3), alappenzkerek, MidpointRounding.AwayFromZero) * aktszerviz / 100;
                        int van = 0;
                        // For components drs is not part of the match, and the entries opened
                        // below leave drse unset.
                        for (int j = 0; j < afabontas_list.Count; j++)
                        {
                            if ((afabontas_list[j].afaid == fizetgrid.termekek[i].afaid && afabontas_list[j].afa_ertek == fizetgrid.termekek[i].afa_ertek && afabontas_list[j].szervizdije == 0 && tipus == 0)
                                || (afabontas_list[j].afa_ertek == fizetgrid.termekek[i].afa_ertek && afabontas_list[j].szervizdije == 0 && tipus == 1))
                            {
                                van = 1;
                                afabontas_list[j].brutto += Math.Round(fizetett_osszeg * Math.Round(aktmenu.menudarabszam, 3), alappenzkerek, MidpointRounding.AwayFromZero);
                            }
                        }
                        for (int j = 0; j < teljesafabontas_list.Count; j++)
                        {
                            if ((teljesafabontas_list[j].afaid == fizetgrid.termekek[i].afaid && teljesafabontas_list[j].afa_ertek == fizetgrid.termekek[i].afa_ertek && teljesafabontas_list[j].szervizdije == 0 && tipus == 0)
                                || (teljesafabontas_list[j].afa_ertek == fizetgrid.termekek[i].afa_ertek && teljesafabontas_list[j].szervizdije == 0 && tipus == 1))
                            {
                                teljesafabontas_list[j].brutto += Math.Round(eredeti_osszeg * Math.Round(aktmenu.menudarabszam, 3), alappenzkerek, MidpointRounding.AwayFromZero);
                            }
                        }
                        if (van == 0)
                        {
                            // Opens new paid and full entries for the component, multiplied by the
                            // menu quantity, following the same tipus rules as ordinary items.
                            afabonttype uj = new afabonttype(szernev);
                            uj.szervizdije = 0;
                            uj.brutto = Math.Round(fizetett_osszeg * Math.Round(aktmenu.menudarabszam, 3), alappenzkerek, MidpointRounding.AwayFromZero);
                            uj.afa_ertek = fizetgrid.termekek[i].afa_ertek;
                            if (tipus == 0)
                                uj.afaid = fizetgrid.termekek[i].afaid;
                            else if (tipus == 1)
                            { uj.afanev = uj.afa_ertek.ToString() + "%"; uj.afaid = 0; }
                            if (uj.brutto != 0)
                            {
                                afabontas_list.Add(uj);
                            }


                            uj = new afabonttype(szernev);
                            uj.szervizdije = 0;
                            uj.brutto = Math.Round(eredeti_osszeg * Math.Round(aktmenu.menudarabszam, 3), alappenzkerek, MidpointRounding.AwayFromZero);
                            uj.afa_ertek = fizetgrid.termekek[i].afa_ertek;
                            uj.afaid = fizetgrid.termekek[i].afaid;

                            if (uj.brutto != 0)
                            {
                                teljesafabontas_list.Add(uj);
                            }
                        }

                    }

                }

                // szervizafaa "0" spreads the service over the product rates. Any other text is
                // read as one fixed rate for a single service row.
                if (szervizafaa == "0")
                {
                    // Temporary per-rate weights; its rows are never returned, only used to size
                    // the service rows.
                    System.Collections.ObjectModel.ObservableCollection<afabonttype> servafabontas = new System.Collections.ObjectModel.ObservableCollection<afabonttype>();
                    // When grid rows carry precomputed szervizdijment amounts, their sum replaces
                    // the accrued szervizdijfizetendo as the service total, split by the rate of
                    // the rows that carry them.
                    double servalap = 0;
                    for (int i = 0; i < fizetgrid.termekek.Count; i++)
                    {
                        if (fizetgrid.termekek[i].szervizdijment != 0)
                        {
                            servalap += fizetgrid.termekek[i].szervizdijment;
                        }
                    }
                    servalap = Math.Round(servalap, alappenzkerek, MidpointRounding.AwayFromZero);
                    if (servalap != 0)
                    {
                        for (int j = 0; j < fizetgrid.termekek.Count; j++)
                        {
                            int van = 0;
                            if (fizetgrid.termekek[j].szervizdijment != 0)
                            {
                                for (int i = 0; i < servafabontas.Count; i++)
                                {
                                    // Groups service amounts by rate alone, whatever the row's
                                    // afaid or drs.
                                    if (servafabontas[i].afa_ertek == fizetgrid.termekek[j].afa_ertek)
                                    {
                                        van = 1;
                                        servafabontas[i].brutto += fizetgrid.termekek[j].szervizdijment;
                                    }
                                }
                                if (van == 0)
                                {
                                    afabonttype ujafa = new afabonttype(szernev);
                                    ujafa.afa_ertek = fizetgrid.termekek[j].afa_ertek;
                                    ujafa.brutto = fizetgrid.termekek[j].szervizdijment;
                                    servafabontas.Add(ujafa);
                                }

                            }
                        }
                        // Each rate but the last gets its own rounded amount, and the last gets
                        // what remains of the rounded total. Example with alappenzkerek 0: parts
                        // 60.3 and 40.1, total round(100.4) = 100, so the first gets 60 and the
                        // last 100 - 60 = 40.
                        double szervizosszegsum = servalap;
                        for (int j = 0; j < servafabontas.Count; j++)
                        {
                            if (j == servafabontas.Count - 1)
                            {
                                afabonttype ujafa = new afabonttype(szernev);
                                ujafa.afa_ertek = servafabontas[j].afa_ertek;
                                ujafa.afanev = szernev + " (" + ujafa.afa_ertek.ToString() + "%)";
                                ujafa.szervizdije = 1;
                                ujafa.brutto = szervizosszegsum;
                                szervizosszegsum -= ujafa.brutto;
                                afabontas_list.Add(ujafa);

                            }
                            else
                            {
                                afabonttype ujafa = new afabonttype(szernev);
                                ujafa.afa_ertek = servafabontas[j].afa_ertek;
                                ujafa.afanev = szernev + " (" + ujafa.afa_ertek.ToString() + "%)";
                                ujafa.szervizdije = 1;
                                ujafa.brutto = Math.Round(servafabontas[j].brutto, alappenzkerek, MidpointRounding.AwayFromZero);
                                szervizosszegsum -= ujafa.brutto;
                                afabontas_list.Add(ujafa);

                            }

                        }
                    }
                    else
                    {
                        // No precomputed amounts, so the accrued or given service total is spread
                        // in proportion to the product buckets' gross amounts.
                        if (szervizdijfizetendo > 0)
                        {
                            szervizdijfizetendo = Math.Round(szervizdijfizetendo, alappenzkerek, MidpointRounding.AwayFromZero);
                            double termek_arok = 0;
                            // Counts buckets with a positive paid amount; when there are none, the
                            // full-price list supplies the weights instead.
                            for (int ii = 0; ii < afabontas_list.Count; ii++)
                            {
                                if (afabontas_list[ii].brutto > 0)
                                    termek_arok++;
                            }
                            if (termek_arok != 0)
                            {
                                double osszbrutto = 0;
                                int utolsoelem = 0;
                                for (int ii = 0; ii < afabontas_list.Count; ii++)
                                {
                                    // Only positive buckets without drs serve as weights, and
                                    // osszbrutto is their sum.
                                    if (afabontas_list[ii].brutto > 0 && afabontas_list[ii].drse == 0)
                                    {
                                        osszbrutto += afabontas_list[ii].brutto;
                                        int van = 0;
                                        for (int j = 0; j < servafabontas.Count; j++)
                                        {
                                            if (servafabontas[j].afa_ertek == afabontas_list[ii].afa_ertek)
                                            {
                                                van = 1;
                                                servafabontas[j].brutto += afabontas_list[ii].brutto;
                                            }
                                        }
                                        if (van == 0)
                                        {
                                            afabonttype ujafa = new afabonttype(szernev);
                                            ujafa.afa_ertek = afabontas_list[ii].afa_ertek;
                                            ujafa.brutto = afabontas_list[ii].brutto;
                                            servafabontas.Add(ujafa);
                                        }
                                        utolsoelem = ii;
                                    }

                                }
                                // Each rate gets service * its gross / osszbrutto, and the last
                                // rate gets the remainder. Example: service 300, 27% gross 2000,
                                // 5% gross 1000: 27% gets 200, and 5% gets 300 - 200 = 100. This
                                // rounding sends midpoints to even.
                                double mitmarfizettemervenn = 0;
                                for (int j = 0; j < servafabontas.Count; j++)
                                {
                                    afabonttype ujelem = new afabonttype(szernev);
                                    ujelem.szervizdije = 1;
                                    ujelem.afa_ertek = servafabontas[j].afa_ertek;
                                    ujelem.afanev = szernev + " (" + ujelem.afa_ertek.ToString() + "%)";

                                    if (j != servafabontas.Count - 1)
                                    {
                                        ujelem.brutto = Math.Round((szervizdijfizetendo * servafabontas[j].brutto) / osszbrutto, alappenzkerek);
                                        mitmarfizettemervenn += ujelem.brutto;

                                    }
                                    else
                                    { ujelem.brutto = szervizdijfizetendo - mitmarfizettemervenn; }
                                    afabontas_list.Add(ujelem);
                                }
                            }
                            else


                            if (teljesafabontas_list.Count != 0)
                            {
                                // Same split as above, weighted by full prices. This branch is
                                // reached when no paid bucket is positive, e.g. when every item
                                // was discounted to zero.
                                double osszbrutto = 0;
                                int utolsoelem = 0;
                                for (int ii = 0; ii < teljesafabontas_list.Count; ii++)
                                {
                                    if (teljesafabontas_list[ii].brutto > 0 && teljesafabontas_list[ii].drse == 0)
                                    {
                                        osszbrutto += teljesafabontas_list[ii].brutto;
                                        int van = 0;
                                        for (int j = 0; j < servafabontas.Count; j++)
                                        {
                                            if (servafabontas[j].afa_ertek == teljesafabontas_list[ii].afa_ertek)
                                            {
                                                van = 1;
                                                servafabontas[j].brutto += teljesafabontas_list[ii].brutto;
                                            }
                                        }
                                        if (van == 0)
                                        {
                                            afabonttype ujafa = new afabonttype(szernev);
                                            ujafa.afa_ertek = teljesafabontas_list[ii].afa_ertek;
                                            ujafa.brutto = teljesafabontas_list[ii].brutto;
                                            servafabontas.Add(ujafa);
                                        }
                                        utolsoelem = ii;
                                    }

                                }
                                double mitmarfizettemervenn = 0;
                                for (int j = 0; j < servafabontas.Count; j++)
                                {
                                    afabonttype ujelem = new afabonttype(szernev);
                                    ujelem.szervizdije = 1;
                                    ujelem.afa_ertek = servafabontas[j].afa_ertek;
                                    ujelem.afanev = szernev + " (" + ujelem.afa_ertek.ToString() + "%)";

                                    if (j != servafabontas.Count - 1)
                                    {
                                        ujelem.brutto = Math.Round((szervizdijfizetendo * servafabontas[j].brutto) / osszbrutto, alappenzkerek);
                                        mitmarfizettemervenn += ujelem.brutto;

                                    }
                                    else
                                    { ujelem.brutto = szervizdijfizetendo - mitmarfizettemervenn; }
                                    afabontas_list.Add(ujelem);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A fixed service rate: szervizafaa is parsed with the current culture, and
                    // text that does not parse leaves the rate at 0. The whole service amount goes
                    // into one row.
                    if (szervizdijfizetendo > 0)
                    {


                        double szv = 0;
                        double.TryParse(szervizafaa, out szv);
                        afabonttype ujelem = new afabonttype(szernev);
                        ujelem.szervizdije = 1;
                        ujelem.afanev = szernev + " (" + szv.ToString() + "%)";
                        ujelem.afa_ertek = szv;
                        ujelem.brutto = szervizdijfizetendo;
                        afabontas_list.Add(ujelem);

                    }
                }
                try
                {
                    double szervizdij_mp = 0;
                    for (int i = 0; i < afabontas_list.Count; i++)
                    {
                        if (afabontas_list[i].szervizdije == 1)
                        {
                            szervizdij_mp += afabontas_list[i].brutto;
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Net is taken back out of gross for every row: brutto 1270 at 27 percent gives
                // netto 1000. afa is the plain difference, so netto + afa equals brutto exactly.
                for (int i = 0; i < afabontas_list.Count; i++)
                {
                    var elem = afabontas_list[i];
                    elem.netto = Math.Round(elem.brutto / (1 + elem.afa_ertek / 100), alappenzkerek, MidpointRounding.AwayFromZero);
                    elem.afa = elem.brutto - elem.netto;
                }

              
                return afabontas_list;

            }
            catch (Exception hiba)
            {
                globals.hiba(hiba.Message + hiba.StackTrace);
            }
            // Reached only after an exception has been reported.
            return null;
        }
        /// <summary>
        /// Builds the tax breakdown straight from the database for the order rows whose ids are
        /// listed, comma-separated, in rendelesidek, which is placed inside IN (...). Paid and
        /// full-price sums per afaid, rate and drs come from one query, and then service and fee
        /// rows are added as in afabontas. The returned list is never null: after an exception it
        /// holds whatever was added before the failure. An empty rendelesidek gives IN (), which
        /// MySQL rejects, so the list comes back empty.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<afabonttype> get_afalist_bontott(MySql.Data.MySqlClient.MySqlConnection DB2, string rendelesidek,double szervizdj, double futardijbrutto, int alappenzkerek, string alappenznem, string szernev, string afaosszevonas, string szervizafa, string futardijmegnevezes)
        {
            System.Collections.ObjectModel.ObservableCollection<afabonttype> afabontas_list = new System.Collections.ObjectModel.ObservableCollection<afabonttype>();
            System.Collections.ObjectModel.ObservableCollection<afabonttype> teljesafa_list = new System.Collections.ObjectModel.ObservableCollection<afabonttype>();
            try
            {
                // Running sums of paid and full gross over the rows without drs; they are the
                // denominators of the service split.
                double fizetendoossz = 0; double teljesosszsum = 0;
                // The first half sums rows outside menus. Adding 0.0001 before ROUND pushes halves
                // up, and full prices are always rounded to whole units. rafaertek on a row
                // overrides the product's afa_ertek. The second half gives each component its
                // share of the header price: header price * component price / sum of component
                // prices, or header price / component count when that sum is 0. The outer query
                // merges both halves and sorts by paid amount, largest first.
                string all = "SELECT SUM(osszeg) as osszeg, SUM(teljesosszeg) as teljesosszeg,  afaid, afa_nev, afa_ertek, drs FROM ( \r\n" +
                "                        select SUM(ROUND(termek_ar * termek_db+ 0.0001,  0)) as teljesosszeg\r\n" +
                "                        , SUM(ROUND(fizetett_ar * termek_db+ 0.0001, " + alappenzkerek.ToString() + ")) as osszeg, afaid, afa_nev, IFNULL(rendeles.rafaertek, afa_ertek) as afa_ertek, IFNULL(drs, 0) as drs FROM rendeles\r\n" +
                "                        JOIN termek on termek_id  = termekid\r\n" +
                "                        JOIN afa ON afa_id = afaid\r\n" +
                "                        where storno_id is null AND rendelesid IN (" + rendelesidek + ")  AND rendeles.menu_id IS NULL \r\n" +
                "                        GROUP BY afaid, IFNULL(rendeles.rafaertek, afa_ertek),  IFNULL(drs, 0)  \r\n" +
                "                        UNION ALL \r\n" +
                "                        SELECT SUM(CASE WHEN totalmenuar_teljes != 0 THEN    aktmenuar_teljes * (termek_ar + IFNULL(modosito_osszeg, 0)) * termek_db / totalmenuar_teljes ELSE aktmenuar_teljes / totalmenudarab  END) as teljesosszeg\r\n" +
                "                       , SUM(CASE WHEN totalmenuar != 0 THEN    aktmenuar * fizetett_ar * termek_db / totalmenuar ELSE aktmenuar / totalmenudarab  END) as osszeg  \r\n" +
                "                       , afaid, afa_nev, IFNULL(rendeles.rafaertek, afa_ertek) as afa_ertek, 0 as drs \r\n" +
                "                       FROM rendeles \r\n" +
                "                       JOIN (SELECT menu_id, SUM(CASE WHEN menu_id = rendelesid THEN fizetett_ar * termek_db ELSE 0 END) as aktmenuar \r\n" +
                "                       , SUM(CASE WHEN menu_id != rendelesid THEN fizetett_ar * termek_db ELSE 0 END)  as totalmenuar \r\n" +
                "                       , SUM(CASE WHEN menu_id != rendelesid THEN 1 ELSE 0 END) as totalmenudarab \r\n" +
                "                       , SUM(CASE WHEN menu_id != rendelesid THEN termek_ar * termek_db ELSE 0 END)  as totalmenuar_teljes\r\n" +
                 "                       , SUM(CASE WHEN menu_id = rendelesid THEN ROUND((termek_ar + IFNULL(modosito_osszeg, 0) + 0.0001)  * termek_db) ELSE 0 END) as aktmenuar_teljes \r\n" +
                "                       FROM rendeles WHERE rendelesid IN (" + rendelesidek + ")  AND menu_id IS NOT null  AND storno_id IS NULL \r\n" +
                "                       GROUP BY menu_id) t ON t.menu_id = rendeles.menu_id \r\n" +
                "                       JOIN termek on termek_id  = termekid  \r\n" +
                "                       JOIN afa ON afa_id = afaid \r\n" +
                "                       WHERE storno_id is null AND  rendelesid IN (" + rendelesidek + ")  AND rendeles.menu_id IS NOT NULL AND rendeles.menu_id != rendelesid \r\n" +
                "                       GROUP BY afaid, IFNULL(rendeles.rafaertek, afa_ertek)\r\n" +
                "                       ) t GROUP BY afaid, afa_ertek, drs ORDER BY osszeg DESC";


                using (MySqlCommand cmd = new MySqlCommand(all, DB2))
                {
                    // The value is in seconds, letting large orders aggregate without the default
                    // timeout.
                    cmd.CommandTimeout = 99999;
                    using (MySqlDataReader print_rdr = cmd.ExecuteReader())
                    {

                        while (print_rdr.Read())
                        {
                            double ertek = Convert.ToDouble(print_rdr["afa_ertek"]);
                            double teljesosszeg = Math.Round(Convert.ToDouble(print_rdr["teljesosszeg"]), alappenzkerek, MidpointRounding.AwayFromZero);
                            double fizetendoosszeg = Math.Round(Convert.ToDouble(print_rdr["osszeg"]), alappenzkerek, MidpointRounding.AwayFromZero);
                            // Net is derived from the rounded gross, and afa is rounded again so
                            // that both match the printed precision.
                            double netto = Math.Round(fizetendoosszeg / (1 + (ertek / 100)), alappenzkerek, MidpointRounding.AwayFromZero);
                            double afa = Math.Round(fizetendoosszeg - netto, alappenzkerek, MidpointRounding.AwayFromZero);
                            afabonttype afaelem = new afabonttype(szernev);
                            afaelem.afa_ertek = ertek;
                            afaelem.afanev = globals.ekezetconvert_tableload(print_rdr["afa_nev"].ToString()) + " (" + ertek.ToString() + "%)";
                            afaelem.brutto = fizetendoosszeg;
                            afaelem.netto = netto;
                            afaelem.afa = afa;
                            afaelem.afaid = Convert.ToInt64(print_rdr["afaid"]);
                            afaelem.drse = Convert.ToInt32(print_rdr["drs"]);
                            
                                afabontas_list.Add(afaelem);

                            // A twin entry holding the full-price sum; it is used only when the
                            // paid total gives no positive weight.
                            afabonttype teljesafaelem = new afabonttype(szernev);
                            teljesafaelem.afa_ertek = ertek;
                            teljesafaelem.afanev = globals.ekezetconvert_tableload(print_rdr["afa_nev"].ToString()) + " (" + ertek.ToString() + "%)";
                            teljesafaelem.brutto = teljesosszeg;
                            teljesafaelem.afaid = Convert.ToInt64(print_rdr["afaid"]);
                            teljesafaelem.drse = Convert.ToInt32(print_rdr["drs"]);
                           
                                teljesafa_list.Add(teljesafaelem);


                            // drs rows stay in the list but add nothing to the service
                            // denominators.
                            if (afaelem.drse == 0)
                            {
                                fizetendoossz += afaelem.brutto;
                                teljesosszsum += teljesafaelem.brutto;
                            }
                        }
                    }
                }

                if (szervizdj > 0)
                {
                    szervizdj = Math.Round(szervizdj, alappenzkerek, MidpointRounding.AwayFromZero);
                    // Splitting by rate happens only with szervizafa "0", a Ft currency and a
                    // positive paid total; otherwise the else-if tries the full-price total, and
                    // failing that one row at a fixed rate is written.
                    if (szervizafa == "0" && alappenznem.Trim() == "Ft" && fizetendoossz > 0)
                    {
                        // ertekekek records which rates have already received their service row,
                        // so each rate gets exactly one.
                        Dictionary<double, int> ertekekek = new Dictionary<double, int>();
                        double adottafaalap = 0;
                        double teljesafa = 0;
                        double afa = 0;
                        for (int i = 0; i < afabontas_list.Count; i++)
                        {
                            if (afabontas_list[i].drse == 0)
                            {
                                if (!ertekekek.ContainsKey(afabontas_list[i].afa_ertek))
                                {
                                    double ertek = 0;
                                    // The rate's weight sums brutto over every entry at that rate,
                                    // including drs entries with the same rate.
                                    for (int kj = 0; kj < afabontas_list.Count; kj++)
                                    {
                                        if (afabontas_list[kj].afa_ertek == afabontas_list[i].afa_ertek)
                                        {
                                            ertek += afabontas_list[kj].brutto;
                                        }
                                    }
                                    ertekekek[afabontas_list[i].afa_ertek] = 1;
                                    int eleg = 1;
                                    // eleg stays 1 only when this rate was the last drs-free rate
                                    // still waiting, which triggers the remainder branch.
                                    for (int i2 = 0; i2 < afabontas_list.Count; i2++)
                                    {
                                        if (afabontas_list[i2].drse == 0)
                                        {
                                            if (!ertekekek.ContainsKey(afabontas_list[i2].afa_ertek)) eleg = 0;
                                        }
                                    }
                                    // Not the last rate: proportional share. Example: service 500,
                                    // paid total 5000, 27% at 3000 gives 300; 5% at 2000 is then
                                    // the last and gets 500 - 300 = 200. Service rows added here
                                    // are visited later in the loop, but their rate is already
                                    // recorded, so they are skipped.
                                    if (eleg == 0)
                                    {
                                        afabonttype servafa = new afabonttype(szernev);
                                        servafa.szervizdije = 1;
                                        servafa.afa_ertek = afabontas_list[i].afa_ertek;
                                        servafa.afanev = szernev + " (" + servafa.afa_ertek.ToString() + "%)";
                                        servafa.brutto = (Math.Round(szervizdj * ertek / fizetendoossz, alappenzkerek, MidpointRounding.AwayFromZero));
                                        servafa.netto = Math.Round((servafa.brutto) / (1 + (servafa.afa_ertek / 100)), alappenzkerek, MidpointRounding.AwayFromZero);
                                        servafa.afa = servafa.brutto - servafa.netto;
                                        afabontas_list.Add(servafa);

                                        adottafaalap += servafa.brutto;
                                        teljesafa += servafa.netto;
                                        afa += servafa.afa;
                                    }
                                    else
                                    {
                                        afabonttype servafa = new afabonttype(szernev);
                                        servafa.afa_ertek = afabontas_list[i].afa_ertek;
                                        servafa.afanev = szernev + " (" + servafa.afa_ertek.ToString() + "%)";
                                        // The last rate gets the charge minus what the earlier
                                        // rates took, so rounding never changes the total.
                                        servafa.brutto = (szervizdj - adottafaalap);
                                        servafa.netto = Math.Round((servafa.brutto) / (1 + (servafa.afa_ertek / 100)), alappenzkerek, MidpointRounding.AwayFromZero);
                                        servafa.afa = servafa.brutto - servafa.netto;
                                       
                                        servafa.szervizdije = 1;
                                        afabontas_list.Add(servafa);

                                        adottafaalap += servafa.brutto;
                                        teljesafa += servafa.netto;
                                        afa += servafa.afa;
                                    }
                                }
                            }
                        }
                    }
                    else if (szervizafa == "0" && alappenznem.Trim() == "Ft" && teljesosszsum > 0)
                    {
                        Dictionary<double, int> ertekekek = new Dictionary<double, int>();
                        double adottafaalap = 0;
                        double teljesafa = 0;
                        double afa = 0;
                        for (int i = 0; i < teljesafa_list.Count; i++)
                        {
                            if (teljesafa_list[i].drse == 0)
                            {
                                if (!ertekekek.ContainsKey(teljesafa_list[i].afa_ertek))
                                {
                                    double ertek = 0;
                                    for (int kj = 0; kj < teljesafa_list.Count; kj++)
                                    {
                                        if (teljesafa_list[kj].afa_ertek == teljesafa_list[i].afa_ertek)
                                        {
                                            ertek += teljesafa_list[kj].brutto;
                                        }
                                    }
                                    ertekekek[teljesafa_list[i].afa_ertek] = 1;
                                    int eleg = 1;
                                    for (int i2 = 0; i2 < teljesafa_list.Count; i2++)
                                    {
                                        if (teljesafa_list[i2].drse == 0)
                                        {
                                            if (!ertekekek.ContainsKey(teljesafa_list[i2].afa_ertek)) eleg = 0;
                                        }
                                    }
                                    if (eleg == 0)
                                    {
                                        afabonttype servafa = new afabonttype(szernev);
                                        servafa.szervizdije = 1;
                                        servafa.afa_ertek = afabontas_list[i].afa_ertek;
                                        servafa.afanev = szernev + " (" + servafa.afa_ertek.ToString() + "%)";
                                        servafa.brutto = (Math.Round(szervizdj * ertek / teljesosszsum, alappenzkerek, MidpointRounding.AwayFromZero));
                                        servafa.netto = Math.Round((servafa.brutto) / (1 + (servafa.afa_ertek / 100)), alappenzkerek, MidpointRounding.AwayFromZero);
                                        servafa.afa = servafa.brutto - servafa.netto;
                                        afabontas_list.Add(servafa);

                                        adottafaalap += servafa.brutto;
                                        teljesafa += servafa.netto;
                                        afa += servafa.afa;
                                    }
                                    else
                                    {
                                        afabonttype servafa = new afabonttype(szernev);
                                        servafa.afa_ertek = afabontas_list[i].afa_ertek;
                                        servafa.afanev = szernev + " (" + servafa.afa_ertek.ToString() + "%)";
                                        servafa.brutto = (szervizdj - adottafaalap);
                                        servafa.netto = Math.Round((servafa.brutto) / (1 + (servafa.afa_ertek / 100)), alappenzkerek, MidpointRounding.AwayFromZero);
                                        servafa.afa = servafa.brutto - servafa.netto;
                                        servafa.szervizdije = 1;
                                        afabontas_list.Add(servafa);

                                        adottafaalap += servafa.brutto;
                                        teljesafa += servafa.netto;
                                        afa += servafa.afa;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        afabonttype afaelem = new afabonttype(szernev);
                        afaelem.szervizdije = 1;
                        afaelem.afa_ertek = 0;
                        try
                        {
                            afaelem.afa_ertek = Convert.ToDouble(szervizafa);
                        }
                        catch { }
                        afaelem.afanev = szernev;
                        afaelem.brutto = szervizdj;
                        afaelem.netto = Math.Round(szervizdj / (1 + (afaelem.afa_ertek / 100)), alappenzkerek, MidpointRounding.AwayFromZero);
                        afaelem.afa = afaelem.brutto - afaelem.netto;
                        afabontas_list.Add(afaelem);
                    }
                }
                // Fixed 27 percent fee row with szervizdije 2, computed the same way as in
                // get_afalist_uj.
                if (futardijbrutto != 0)
                {
                    afabonttype afaelem = new afabonttype(szernev);
                    afaelem.szervizdije = 2;
                    afaelem.afa_ertek = 27;
                    double netto=Math.Round(futardijbrutto / 1.27, alappenzkerek);
                    afaelem.afanev = futardijmegnevezes;
                    afaelem.brutto = futardijbrutto;
                    afaelem.netto = netto;
                    afaelem.afa = futardijbrutto - netto;
                    afabontas_list.Add(afaelem);
                }
               
            }
            catch (Exception hiba)
            {
                globals.hiba(hiba.Message + hiba.StackTrace);
            }
            return afabontas_list;
        }
        /// <summary>
        /// Builds the tax list from SQL like get_afalist_bontott, and also appends a CRLF-separated
        /// text line per row to afabontas. afaosszevonas "1" merges all afaid of the same rate into
        /// one row with afaid 0 and name "N%". The fee appears only in the text and the sums, not
        /// as a list entry. After an exception the list holds the rows added so far.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<afabonttype> get_afalist_regi(MySql.Data.MySqlClient.MySqlConnection DB2, string rendelesidek, double szervizdj, double futardijbrutto, ref string afabontas, int alappenzkerek, string alappenznem, string szernev, string afaosszevonas, string szervizafa, string futardijmegnevezes)
        {
            System.Collections.ObjectModel.ObservableCollection<afabonttype> afabontas_list = new System.Collections.ObjectModel.ObservableCollection<afabonttype>();
            try
            {

                double sumbrutto = 0;
                double sumteljesbrutto = 0;
                double sumnetto = 0;
                double szervizdijfizetendo = 0;
                string sub_where = "";
                // The merged query groups by rate and drs only and builds afa_nev itself with
                // CONCAT. posszeg sums only rows with a positive paid price outside menus; the
                // menu half counts every component.
                if (afaosszevonas == "1")
                {
                    sub_where = "SELECT SUM(osszeg) as osszeg, SUM(posszeg) as posszeg, 0 as afaid,  CONCAT(afa_ertek, '%') as afa_nev, afa_ertek, drs FROM ( \r\n" +
                                "                                select SUM(CASE WHEN fizetett_ar > 0 THEN  ROUND(fizetett_ar * termek_db + 0.0001, " + alappenzkerek.ToString() + ") ELSE 0 END) as posszeg, SUM(ROUND(fizetett_ar * termek_db + 0.0001, " + alappenzkerek.ToString() + ") ) as osszeg, afaid, afa_nev, IFNULL(rendeles.rafaertek, afa_ertek) as afa_ertek , IFNULL(drs , 0) as drs\r\n" +
                                "                               from rendeles  \r\n" +
                                "                                JOIN termek on termek_id  = termekid \r\n" +
                                "                                JOIN afa ON afa_id = afaid \r\n" +
                                "                                where storno_id is null AND rendelesid IN (" + rendelesidek + ")  AND rendeles.menu_id IS NULL \r\n" +
                                "                                GROUP BY  IFNULL(rendeles.rafaertek, afa_ertek) , IFNULL(drs , 0)\r\n" +
                                "                                UNION ALL \r\n" +
                                "                                SELECT SUM(CASE WHEN totalmenuar != 0 THEN    aktmenuar * fizetett_ar * termek_db / totalmenuar ELSE aktmenuar / totalmenudarab  END) as posszeg , SUM(CASE WHEN totalmenuar != 0 THEN    aktmenuar * fizetett_ar * termek_db / totalmenuar ELSE aktmenuar / totalmenudarab  END) as osszeg\r\n" +
                                "                               , afaid, afa_nev, IFNULL(rendeles.rafaertek, afa_ertek) as afa_ertek , 0 as drs\r\n" +
                                "                               FROM rendeles \r\n" +
                                "                               JOIN (SELECT menu_id, SUM(CASE WHEN menu_id = rendelesid THEN fizetett_ar * termek_db ELSE 0 END) as aktmenuar \r\n" +
                                "                               , SUM(CASE WHEN menu_id != rendelesid THEN fizetett_ar * termek_db ELSE 0 END)  as totalmenuar \r\n" +
                                "                               , SUM(CASE WHEN menu_id != rendelesid THEN 1 ELSE 0 END) as totalmenudarab \r\n" +
                                "                               FROM rendeles WHERE rendelesid IN (" + rendelesidek + ")  AND menu_id IS NOT null  AND storno_id IS NULL \r\n" +
                                "                               GROUP BY menu_id) t ON t.menu_id = rendeles.menu_id \r\n" +
                                "                               JOIN termek on termek_id  = termekid  \r\n" +
                                "                               JOIN afa ON afa_id = afaid \r\n" +
                                "                               WHERE storno_id is null AND  rendelesid IN (" + rendelesidek + ")  AND rendeles.menu_id IS NOT NULL AND rendeles.menu_id != rendelesid \r\n" +
                                "                               GROUP BY  IFNULL(rendeles.rafaertek, afa_ertek)   \r\n" +  
                                "                               ) t GROUP BY  afa_ertek, drs ORDER BY osszeg DESC";


                }
                else
                {
                    // Like get_afalist_bontott's query but without full-price sums, grouped by
                    // afaid, rate and drs.
                    sub_where = "SELECT SUM(osszeg) as osszeg, SUM(posszeg) as posszeg, afaid, afa_nev, afa_ertek, drs FROM ( \r\n" +
                                "                                 select SUM(CASE WHEN fizetett_ar > 0 THEN   ROUND(fizetett_ar * termek_db+ 0.0001, " + alappenzkerek.ToString() + ")  ELSE 0 END ) as posszeg , SUM(ROUND(fizetett_ar * termek_db+ 0.0001, " + alappenzkerek.ToString() + ")  ) as osszeg, afaid, afa_nev, IFNULL(rendeles.rafaertek, afa_ertek) as afa_ertek, IFNULL(drs , 0) as drs\r\n" +
                                "                                from rendeles  \r\n" +
                                "                                 JOIN termek on termek_id  = termekid \r\n" +
                                "                                 JOIN afa ON afa_id = afaid \r\n" +
                                "                                 where storno_id is null AND rendelesid IN (" + rendelesidek + ")  AND rendeles.menu_id IS NULL \r\n" +
                                "                                 GROUP BY afaid, IFNULL(rendeles.rafaertek, afa_ertek)  , IFNULL(drs, 0)\r\n" +
                                "                                 UNION ALL \r\n" +
                                "                                 SELECT SUM(CASE WHEN totalmenuar != 0 THEN    aktmenuar * fizetett_ar * termek_db / totalmenuar ELSE aktmenuar / totalmenudarab  END) as posszeg  ,SUM(CASE WHEN totalmenuar != 0 THEN    aktmenuar * fizetett_ar * termek_db / totalmenuar ELSE aktmenuar / totalmenudarab  END) as osszeg  \r\n" +
                                "                                , afaid, afa_nev, IFNULL(rendeles.rafaertek, afa_ertek) as afa_ertek , 0 as drs\r\n" +
                                "                                FROM rendeles \r\n" +
                                "                                JOIN (SELECT menu_id, SUM(CASE WHEN menu_id = rendelesid THEN fizetett_ar * termek_db ELSE 0 END) as aktmenuar \r\n" +
                                "                                , SUM(CASE WHEN menu_id != rendelesid THEN fizetett_ar * termek_db ELSE 0 END)  as totalmenuar \r\n" +
                                "                                , SUM(CASE WHEN menu_id != rendelesid THEN 1 ELSE 0 END) as totalmenudarab \r\n" +
                                "                                FROM rendeles WHERE rendelesid IN (" + rendelesidek + ")  AND menu_id IS NOT null  AND storno_id IS NULL \r\n" +
                                "                                GROUP BY menu_id) t ON t.menu_id = rendeles.menu_id \r\n" +
                                "                                JOIN termek on termek_id  = termekid  \r\n" +
                                "                                JOIN afa ON afa_id = afaid \r\n" +
                                "                                WHERE storno_id is null AND  rendelesid IN (" + rendelesidek + ")  AND rendeles.menu_id IS NOT NULL AND rendeles.menu_id != rendelesid \r\n" +
                                "                                GROUP BY afaid, IFNULL(rendeles.rafaertek, afa_ertek)   \r\n" +
                                "                                ) t GROUP BY afaid, afa_ertek, drs ORDER BY osszeg DESC";
                }
                using (MySqlCommand cmd = new MySqlCommand(sub_where, DB2))
                {
                    cmd.CommandTimeout = 99999;
                    using (MySqlDataReader print_rdr = cmd.ExecuteReader())
                    {

                        while (print_rdr.Read())
                        {
                            double ertek = Convert.ToDouble(print_rdr["afa_ertek"]);
                            double fizetendoosszeg = Math.Round(Convert.ToDouble(print_rdr["osszeg"]), alappenzkerek, MidpointRounding.AwayFromZero);
                            double netto = Math.Round(fizetendoosszeg / (1 + (ertek / 100)), alappenzkerek, MidpointRounding.AwayFromZero);
                            double afa = Math.Round(fizetendoosszeg - netto, alappenzkerek, MidpointRounding.AwayFromZero);
                            sumbrutto += Math.Round(Convert.ToDouble(print_rdr["posszeg"]), alappenzkerek, MidpointRounding.AwayFromZero);
                            sumnetto += netto;
                            sumteljesbrutto += afa;
                            // Merged rows use name~~netto~afa~brutto; the others put the rate in
                            // the second field: name~rate~netto~afa~brutto. Both write afa_nev as
                            // stored, without conversion.
                            if (afaosszevonas == "1")
                            {
                                if (afabontas != "")
                                    afabontas += "\r\n";
                                afabontas += print_rdr["afa_nev"].ToString() + "~~" + netto.ToString() + "~" + afa.ToString() + "~" + fizetendoosszeg.ToString();
                            }
                            else
                            {
                                if (afabontas != "")
                                    afabontas += "\r\n";
                                afabontas += print_rdr["afa_nev"].ToString() + "~" + ertek.ToString() + "~" + netto.ToString() + "~" + afa.ToString() + "~" + fizetendoosszeg.ToString();
                            }
                            afabonttype afaelem = new afabonttype(szernev);
                            afaelem.afa_ertek = ertek;
                            afaelem.drse = Convert.ToInt32(print_rdr["drs"].ToString());
                            afaelem.afaid = Convert.ToInt64(print_rdr["afaid"].ToString());
                            afaelem.afanev = globals.ekezetconvert_tableload(print_rdr["afa_nev"].ToString()) + " (" + ertek.ToString() + "%)";
                            afaelem.brutto = fizetendoosszeg;
                            afaelem.netto = netto;
                            afaelem.afa = afa;
                            // Here szervizdijfizetendo is the service split's denominator: the
                            // gross of rows without drs.
                            if (afaelem.drse == 0)
                                szervizdijfizetendo += afaelem.brutto;
                            afabontas_list.Add(afaelem);
                        }
                        if (szervizdj > 0)
                        {
                            szervizdj = Math.Round(szervizdj, alappenzkerek, MidpointRounding.AwayFromZero);
                            // Same rate-by-rate service split as in get_afalist_bontott, without
                            // the full-price fallback. Each service row with a non-zero amount is
                            // also written to the text in the five-field form.
                            if (szervizafa == "0" && alappenznem.Trim() == "Ft" && szervizdijfizetendo > 0)
                            {
                                Dictionary<double, int> ertekekek = new Dictionary<double, int>();
                                double adottafaalap = 0;
                                double teljesafa = 0;
                                double afa = 0;
                                for (int i = 0; i < afabontas_list.Count; i++)
                                {
                                    if (afabontas_list[i].drse == 0)
                                    {
                                        if (!ertekekek.ContainsKey(afabontas_list[i].afa_ertek))
                                        {
                                            double ertek = 0;
                                            for (int kj = 0; kj < afabontas_list.Count; kj++)
                                            {
                                                if (afabontas_list[kj].afa_ertek == afabontas_list[i].afa_ertek)
                                                {
                                                    ertek += afabontas_list[kj].brutto;
                                                }
                                            }
                                            ertekekek[afabontas_list[i].afa_ertek] = 1;
                                            int eleg = 1;
                                            for (int i2 = 0; i2 < afabontas_list.Count; i2++)
                                            {
                                                if (afabontas_list[i2].drse == 0)
                                                {
                                                    if (!ertekekek.ContainsKey(afabontas_list[i2].afa_ertek)) eleg = 0;
                                                }
                                            }
                                            if (eleg == 0)
                                            {
                                                afabonttype servafa = new afabonttype(szernev);
                                                servafa.szervizdije = 1;
                                                servafa.afa_ertek = afabontas_list[i].afa_ertek;
                                                servafa.afanev = szernev + " (" + servafa.afa_ertek.ToString() + "%)";
                                                servafa.brutto = (Math.Round(szervizdj * ertek / szervizdijfizetendo, alappenzkerek, MidpointRounding.AwayFromZero));
                                                servafa.netto = Math.Round((servafa.brutto) / (1 + (servafa.afa_ertek / 100)), alappenzkerek, MidpointRounding.AwayFromZero);
                                                servafa.afa = servafa.brutto - servafa.netto;
                                                afabontas_list.Add(servafa);

                                                adottafaalap += servafa.brutto;
                                                teljesafa += servafa.netto;
                                                afa += servafa.afa;
                                                if (servafa.brutto != 0)
                                                {
                                                    if (afabontas != "")
                                                        afabontas += "\r\n";
                                                    afabontas += globals.ekezetconvert_vissza_tableload(szernev) + "~" + servafa.afa_ertek.ToString() + "~" + servafa.netto.ToString() + "~" + servafa.afa.ToString() + "~" + servafa.brutto.ToString();
                                                }
                                            }
                                            else
                                            {
                                                afabonttype servafa = new afabonttype(szernev);
                                                servafa.afa_ertek = afabontas_list[i].afa_ertek;
                                                servafa.afanev = szernev + " (" + servafa.afa_ertek.ToString() + "%)";
                                                // The last rate takes the remainder so the split
                                                // rows add up exactly to szervizdj.
                                                servafa.brutto = (szervizdj - adottafaalap);
                                                servafa.netto = Math.Round((servafa.brutto) / (1 + (servafa.afa_ertek / 100)), alappenzkerek, MidpointRounding.AwayFromZero);
                                                servafa.afa = servafa.brutto - servafa.netto;
                                                servafa.szervizdije = 1;
                                                afabontas_list.Add(servafa);

                                                adottafaalap += servafa.brutto;
                                                teljesafa += servafa.netto;
                                                afa += servafa.afa;
                                                if (servafa.brutto != 0)
                                                {
                                                    if (afabontas != "")
                                                        afabontas += "\r\n";
                                                    afabontas += globals.ekezetconvert_vissza_tableload(szernev) + "~" + servafa.afa_ertek.ToString() + "~" + servafa.netto.ToString() + "~" + servafa.afa.ToString() + "~" + servafa.brutto.ToString();
                                                }
                                            }
                                        }
                                    }
                                }
                                sumbrutto += adottafaalap;
                                sumnetto += teljesafa;
                                sumteljesbrutto += afa;
                            }
                            else
                            {
                                // One service row at the parsed fixed rate (0 if parsing fails),
                                // written to the text in the four-field form with an empty second
                                // field.
                                afabonttype afaelem = new afabonttype(szernev);
                                afaelem.szervizdije = 1;
                                afaelem.afa_ertek = 0;
                                try
                                {
                                    afaelem.afa_ertek = Convert.ToDouble(szervizafa);
                                }
                                catch { }
                                afaelem.afanev = szernev;
                                afaelem.brutto = szervizdj;
                                afaelem.netto = Math.Round(szervizdj / (1 + (afaelem.afa_ertek / 100)), alappenzkerek, MidpointRounding.AwayFromZero);
                                afaelem.afa = afaelem.brutto - afaelem.netto;
                                afabontas_list.Add(afaelem);
                                sumbrutto += afaelem.brutto;
                                sumnetto += afaelem.netto;
                                sumteljesbrutto += afaelem.afa;

                                if (afabontas != "")
                                    afabontas += "\r\n";
                                afabontas += globals.ekezetconvert_vissza_tableload(szernev) + "~~" + afaelem.netto.ToString() + "~" + afaelem.afa.ToString() + "~" + afaelem.brutto.ToString();
                            }
                        }

                        if (futardijbrutto != 0)
                        {
                            // Same 27 percent fee split as the other methods; ekezetconvert_vissza
                            // converts text the same way as ekezetconvert_vissza_tableload.
                            double fnetto = Math.Round(futardijbrutto / 1.27, alappenzkerek);
                            if (afabontas != "")
                                afabontas += "\r\n";
                            afabontas += globals.ekezetconvert_vissza(futardijmegnevezes) + "~~" + fnetto.ToString() + "~" + (futardijbrutto - fnetto).ToString() + "~" + futardijbrutto.ToString();
                            sumbrutto += futardijbrutto;
                            sumnetto += fnetto;
                            sumteljesbrutto += (futardijbrutto - fnetto);
                        }
                    }
                }
            }
            catch (Exception hiba)
            {
                globals.hiba(hiba.Message + hiba.StackTrace);
            }
            return afabontas_list;
        }
        /// <summary>
        /// Reads the string's UTF-8 bytes as Windows-1252 characters, so "é" becomes the two
        /// characters "Ã©" while ASCII text is unchanged. ekezetconvert_tableload reverses it. Any
        /// failure, such as null input or code page 1252 not being registered, returns the input
        /// unchanged.
        /// </summary>
        public static string ekezetconvert_vissza_tableload(string utf16String)
        {
            try
            {
                byte[] utf8Bytes = Encoding.UTF8.GetBytes(utf16String);
                utf16String = Encoding.GetEncoding(1252).GetString(utf8Bytes);
                return utf16String;

            }
            catch (Exception) { return utf16String; }
        }
        /// <summary>
        /// Inverse of ekezetconvert_vissza_tableload: encodes to Windows-1252 bytes and decodes
        /// them as UTF-8, turning "Ã©" back into "é". Characters outside Windows-1252 become '?',
        /// and byte runs that are not valid UTF-8 become U+FFFD. Exceptions return the input.
        /// </summary>
        public static string ekezetconvert_tableload(string utf16String)
        {
            try
            {
                byte[] utf8Bytes = Encoding.GetEncoding(1252).GetBytes(utf16String);
                utf16String = Encoding.UTF8.GetString(utf8Bytes);
                return utf16String;
            }
            catch (Exception) { return utf16String; }
        }
        /// <summary>
        /// Writes one fruitlog row inside the caller's transaction and stores the new counter in
        /// szinkron in the same transaction, so committing or rolling back tr covers both.
        /// Exceptions are reported through hiba and not rethrown, so the caller gets no exception
        /// to react to.
        /// </summary>
        public static void fruigloginsert(fruitlogtype ujlog, MySqlTransaction tr)
        {
            try
            {
                var DB = tr.Connection;
                // Ids come from the in-memory counter rather than from the database, and the
                // counter moves forward before the insert runs, even if the insert then fails.
                long fruitlogid = globals.forgalommezok.fruitlog + 1;
                globals.forgalommezok.fruitlog++;
                string stm = "INSERT INTO fruitlog (fruitlogid, user_id, helyszin_id, gep_id, munkanap_id, asztal_id, hivatkozas_id, datum, tipus, field1, field2, field3, asztal_rendeles_id) VALUES (@fruitlogid, @user_id, @helyszin_id, @gep_id, @munkanap_id, @asztal_id, @hivatkozas_id, @datum, @tipus, @field1, @field2, @field3, @asztal_rendeles_id)";
                using (MySqlCommand cmd = new MySqlCommand(stm, DB, tr))
                {
                    cmd.CommandTimeout = 99999;
                    cmd.Parameters.AddWithValue("@fruitlogid", fruitlogid);
                    cmd.Parameters.AddWithValue("@user_id", ujlog.user_id);

                    cmd.Parameters.AddWithValue("@helyszin_id", ujlog.helyszin_id);
                    cmd.Parameters.AddWithValue("@gep_id", ujlog.gep_id);
                    cmd.Parameters.AddWithValue("@asztal_rendeles_id", ujlog.asztal_rendeles_id);
                    cmd.Parameters.AddWithValue("@munkanap_id", ujlog.munkanap_id);
                    // Absent ids and empty field texts are stored as SQL NULL rather than as 0 or
                    // "".
                    if (ujlog.asztal_id == null)
                        cmd.Parameters.AddWithValue("@asztal_id", DBNull.Value);
                    else
                        cmd.Parameters.AddWithValue("@asztal_id", ujlog.asztal_id.Value);
                    if (ujlog.hivatkozas_id == null)
                        cmd.Parameters.AddWithValue("@hivatkozas_id", DBNull.Value);
                    else
                        cmd.Parameters.AddWithValue("@hivatkozas_id", ujlog.hivatkozas_id.Value);
                    cmd.Parameters.AddWithValue("@datum", ujlog.datum);
                    cmd.Parameters.AddWithValue("@tipus", ujlog.tipus);
                    if (ujlog.field1 == "")
                        cmd.Parameters.AddWithValue("@field1", DBNull.Value);
                    else
                        cmd.Parameters.AddWithValue("@field1", ujlog.field1);
                    if (ujlog.field2 == "")
                        cmd.Parameters.AddWithValue("@field2", DBNull.Value);
                    else
                        cmd.Parameters.AddWithValue("@field2", ujlog.field2);
                    if (ujlog.field3 == "")
                        cmd.Parameters.AddWithValue("@field3", DBNull.Value);
                    else
                        cmd.Parameters.AddWithValue("@field3", ujlog.field3);


                    cmd.ExecuteNonQuery();
                }
                // The statement has no WHERE, so every szinkron row gets the new fruitlog value.
                stm = "UPDATE szinkron SET fruitlog = '" + globals.forgalommezok.fruitlog.ToString() + "'";
                using (MySqlCommand cmd = new MySqlCommand(stm, DB, tr))
                {
                    cmd.ExecuteNonQuery();
                }

            }
            catch (Exception hiba)
            {
                globals.hiba(hiba.Message + hiba.StackTrace);
            }
        }
        /// <summary>
        /// Formats a number with spaces between groups of three integer digits and a dot before the
        /// decimals. Example: -1234567.5 becomes "1 234 567.5" and then "-1 234 567.5". On an
        /// exception the plain ToString text is returned.
        /// </summary>
        public static string szamformaz(double szam)
        {
            try
            {
                int negat = 0;
                if (szam < 0)
                {
                    szam = Math.Abs(szam);
                    negat = 1;
                }
                // A comma from the current culture becomes a dot, so the split at the separator
                // works in any culture.
                string sz = szam.ToString().Replace(',', '.');
                string tizedes = "";
                if (sz.IndexOf('.') != -1)
                {
                    tizedes = sz.Substring(sz.IndexOf('.') + 1);

                    sz = sz.Substring(0, sz.IndexOf('.'));
                }
                string rendezett = "";
                for (int i = 0; i < sz.Length; i++)
                {
                    // Builds the integer part from the right, putting a space before each full
                    // group of three; for 123456 this leaves " 123 456", whose leading space Trim
                    // removes.
                    rendezett = sz.Substring(sz.Length - 1 - i, 1) + rendezett;
                    if ((i + 1) % 3 == 0) rendezett = " " + rendezett;
                }
                if (tizedes != "") rendezett += "." + tizedes;
                if (negat == 1) rendezett = "-" + rendezett.Trim();
                return rendezett.Trim();
            }
            catch
            { }
            return szam.ToString();
        }
        /// <summary>
        /// Setting a discount id replaces kedvezmeny_kategoria with a fresh map. For any value
        /// other than -1 it fills the map from kedvezmeny_kategoria rows over a new connection. A
        /// row that fails to convert is reported and skipped, and a repeated category id keeps the
        /// last percent read.
        /// </summary>
        public static long aktkedvezmeny
        {
            get
            {
                return aktkedvezmenye;
            }
            set
            {
                aktkedvezmenye = value;

                kedvezmeny_kategoria = new Dictionary<long, double>();
                if (aktkedvezmenye != -1)
                {
                    using (MySqlConnection DB = new MySqlConnection(globals.myConnectionString))
                    {
                        DB.Open();
                        string check_query = "select kategoria_id, IFNULL(kedvezmeny_szazalek, 0) as kedvezmeny_szazalek FROM kedvezmeny_kategoria WHERE kedvezmeny_id = '" + aktkedvezmenye.ToString() + "'";

                        using (MySqlCommand cmd = new MySqlCommand(check_query, DB))
                        {
                            using (MySqlDataReader rdr = cmd.ExecuteReader())
                            {

                                while (rdr.Read())
                                {
                                    try
                                    {
                                        kedvezmeny_kategoria[Convert.ToInt64(rdr["kategoria_id"])] = Convert.ToDouble(rdr["kedvezmeny_szazalek"]);
                                    }
                                    catch (Exception hiba)
                                    { globals.hiba(hiba.Message + hiba.StackTrace); }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Like aktkedvezmeny, but first checks that a kedvezmeny row with this id and valid = 1
        /// exists. If not, the id is set back to -1 and the new map stays empty.
        /// </summary>
        public static long vip_aktkedvezmeny
        {
            get
            {
                return vip_aktkedvezmenye;
            }
            set
            {
                vip_aktkedvezmenye = value;

                vip_kedvezmeny_kategoria = new Dictionary<long, double>();
                if (vip_aktkedvezmenye != -1)
                {
                    using (MySqlConnection DB = new MySqlConnection(globals.myConnectionString))
                    {
                        DB.Open();
                        string check_query = "SELECT * FROM kedvezmeny WHERE kedvezmenyid = '" + vip_aktkedvezmenye.ToString() + "' AND valid = 1";

                        using (MySqlCommand cmd = new MySqlCommand(check_query, DB))
                        {
                            using (MySqlDataReader rdr = cmd.ExecuteReader())
                            {

                                // The first reader is closed when its using block ends, before the
                                // second command runs on the same connection, because a MySQL
                                // connection allows only one open reader.
                                if (!rdr.HasRows)
                                {
                                    vip_aktkedvezmenye = -1;
                                    return;
                                }
                            }
                        }
                        check_query = "select kategoria_id, IFNULL(kedvezmeny_szazalek, 0) as kedvezmeny_szazalek FROM kedvezmeny_kategoria WHERE kedvezmeny_id = '" + vip_aktkedvezmenye.ToString() + "'";

                        using (MySqlCommand cmd = new MySqlCommand(check_query, DB))
                        {
                            using (MySqlDataReader rdr = cmd.ExecuteReader())
                            {

                                while (rdr.Read())
                                {
                                    try
                                    {
                                        vip_kedvezmeny_kategoria[Convert.ToInt64(rdr["kategoria_id"])] = Convert.ToDouble(rdr["kedvezmeny_szazalek"]);
                                    }
                                    catch (Exception hiba)
                                    { globals.hiba(hiba.Message + hiba.StackTrace); }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the lowest of the original price, the price after the category discount, after
        /// the vip discount, and after the order's factor rend_kedvezmeny_szaz, which is a
        /// multiplier (0.8 means 80 percent of the price). Both maps are looked up by szuloid.
        /// Example: price 1000, category 10, vip 15, factor 0.8: 900, 850, 800, so 800 is returned,
        /// and kedvezmenyszazalek is set to about 20, the largest of the three percents.
        /// </summary>
        public static double kedvezmenycheck(double termekar, long termekid, long szuloid, double? rend_kedvezmeny_szaz, int kapkedvez, termekgridtyp_alap ujtermek)
        {


            try
            {
                // kapkedvez 0 means the item takes no discount, so the price comes back unchanged
                // with a zero percent.
                if (kapkedvez == 0)
                {
                    ujtermek.kedvezmenyszazalek = 0;
                    return termekar;
                }
                if (kedvezmeny_kategoria == null && vip_kedvezmeny_kategoria == null)
                {
                    ujtermek.kedvezmenyszazalek = 0;
                    return termekar;
                }
                // A very large number stands for "no such discount" so that Math.Min ignores it.
                double kedvarkedv = 1000000000000;
                double kedvarvip = 1000000000000;
                double kedvrend = 1000000000000;
                double kedvszaz = 0;
                if (kedvezmeny_kategoria.ContainsKey(szuloid))
                {
                    // Rounded to two digits more than the money precision, so later rounding of
                    // totals decides the final value.
                    kedvarkedv = Math.Round(termekar * (1 - kedvezmeny_kategoria[szuloid] / 100), alappenzkerek + 2, MidpointRounding.AwayFromZero);
                    if (kedvezmeny_kategoria[szuloid] > kedvszaz) kedvszaz = kedvezmeny_kategoria[szuloid];
                }
                if (vip_kedvezmeny_kategoria.ContainsKey(szuloid))
                {
                    kedvarvip = Math.Round(termekar * (1 - vip_kedvezmeny_kategoria[szuloid] / 100), alappenzkerek + 2, MidpointRounding.AwayFromZero);
                    if (vip_kedvezmeny_kategoria[szuloid] > kedvszaz) kedvszaz = vip_kedvezmeny_kategoria[szuloid];

                }
                if (rend_kedvezmeny_szaz != null)
                {
                    kedvrend = Math.Round(termekar * (rend_kedvezmeny_szaz.Value), alappenzkerek + 2, MidpointRounding.AwayFromZero);
                    // The factor is turned into a percent, (1 - 0.8) * 100, so it can be compared
                    // with the category percents.
                    if ((1 - rend_kedvezmeny_szaz.Value) * 100 > kedvszaz) kedvszaz = (1 - rend_kedvezmeny_szaz.Value) * 100;

                }
                ujtermek.kedvezmenyszazalek = kedvszaz;
                return Math.Min(Math.Min(Math.Min(kedvarkedv, kedvarvip), termekar), kedvrend);
            }
            catch (Exception hiba)
            {
                globals.hiba(hiba.Message + hiba.StackTrace);
            }
            // Reached after a reported exception: the original price is returned, and the percent
            // keeps whatever value was set before the failure.
            return termekar;
        }
        /// <summary>
        /// Passes an error message to asztalfeltolt.hiba. Any exception, including a null
        /// asztalfeltolt, is swallowed, so reporting an error never throws back into the catch
        /// block that called it.
        /// </summary>
        public static void hiba(string str)
        {
            try
            {
                asztalfeltolt.hiba(str);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Same conversion as ekezetconvert_vissza_tableload: UTF-8 bytes read as Windows-1252
        /// text, with the input returned on failure.
        /// </summary>
        public static string ekezetconvert_vissza(string utf16String)
        {
            try
            {
                byte[] utf8Bytes = Encoding.UTF8.GetBytes(utf16String);
                utf16String = Encoding.GetEncoding(1252).GetString(utf8Bytes);
                return utf16String;

            }
            catch (Exception) { return utf16String; }
        }
        /// <summary>
        /// Returns its argument unchanged.
        /// </summary>
        public static string szava(string szo)
        {
            return szo;
        }
        /// <summary>
        /// Same conversion as ekezetconvert_tableload: Windows-1252 bytes decoded as UTF-8, with
        /// the input returned on failure.
        /// </summary>
        public static string ekezetconvert(string utf16String)
        {
            try
            {
                byte[] utf8Bytes = Encoding.GetEncoding(1252).GetBytes(utf16String);
                utf16String = Encoding.UTF8.GetString(utf8Bytes);
                return utf16String;
            }
            catch (Exception) { return utf16String; }
        }
        /// <summary>
        /// Replaces the Hungarian accented vowels in both cases with their plain letters, so "Őszi"
        /// becomes "Oszi". Other accented letters are left as they are. A null string throws inside
        /// the try, is reported through hiba, and null is returned.
        /// </summary>
        public static string ekezettorles(string str)
        {
            try
            {

                str = str.Replace('á', 'a').Replace('é', 'e').Replace('ó', 'o').Replace('ö', 'o').Replace('ő', 'o').Replace('í', 'i').Replace('ű', 'u').Replace('ú', 'u').Replace('ü', 'u');
                str = str.Replace('Á', 'A').Replace('É', 'E').Replace('Ó', 'O').Replace('Ö', 'O').Replace('Ő', 'O').Replace('Í', 'I').Replace('Ű', 'U').Replace('Ú', 'U').Replace('Ü', 'U');
                return str;

            }
            catch (Exception hiba)
            {
                globals.hiba(hiba.Message + hiba.StackTrace);
            }
            return str;
        }
    }
}
