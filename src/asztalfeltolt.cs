/*
 * Loads one open order from the MySQL database into an in-memory grid of line items, then settles
 * the whole order as a single payment. The constructor seeds the shared globals state: connection
 * string, order id, workday and the forgalommezok id counters. asztalfeltoltes must then run to
 * fill termekgrid. fizetes reads termekgrid back to compute the amount due and the service,
 * optionally hands the sale to a register through the prioreladas_vissza or bboxeladas_vissza
 * event, and writes the receipt, afa, payment and closing rows in one transaction that is retried
 * on lock errors. Settings, error reports and register calls all go through events supplied by the
 * host. With no subscriber, settings read as empty strings and register calls return null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using MySql.Data.MySqlClient;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Windows;

namespace tableload
{
    /// <summary>
    /// Holds the state of one loaded order between a call of asztalfeltoltes and a call of fizetes.
    /// asztalfeltoltes fills the public fields; fizetes and the hosting code read them. Most
    /// order-wide values (order id, service percentage, discount ids, id counters) live in globals
    /// rather than here, so only one instance should be active at a time; the constructor registers
    /// itself in globals.asztalfeltolt.
    /// </summary>
    public class asztalfeltolt
    {
        /// <summary>
        /// 100 buckets of line items. Where a line lands depends on globals.alapbontas: with 1
        /// every line goes to bucket 0, with 2 to the bucket of its szek_id, with 3 to kor_szam +
        /// 1, so the default kor_szam of -1 maps to bucket 0. An index outside 0–99 throws, and the
        /// exception is reported through hiba. The elements stay null until asztalfeltoltes creates
        /// them, so fizetes must not run before a load.
        /// </summary>
        public termekgridtype_alap[] termekgrid;
        /// <summary>
        /// Besides being passed to settings lookups and written to gep_id columns, gepid marks two
        /// special asztal_id values. -gepid sets hazhozszallitase and -100 * gepid selects the
        /// "Gyors nyugta" label; with gepid 3 these are -3 and -300.
        /// </summary>
        public long gepid = 1;
        public long asztal_id = 0;
        /// <summary>
        /// Set from asztal_rendeles.szekszam (0 when null or unparsable), then raised to the
        /// highest szek_id found on the order's lines. When no lines are loaded it comes from
        /// asztal.szek instead.
        /// </summary>
        public int szekszam = 0;
        /// <summary>
        /// Number of decimal places used by the money roundings in asztalfeltoltes. Unit prices
        /// read from the database keep two more places than this.
        /// </summary>
        public int alappenzkerek = 0;
        /// <summary>
        /// Chooses the service formula in asztalfeltoltes. 0 multiplies the rounded line total by
        /// the percentage and leaves the product unrounded; 2 does the same only while aktivelvitel
        /// is 1; any other combination takes the difference of two rounded totals.
        /// </summary>
        public int forditottszerviz = 0;
        /// <summary>
        /// kaszino_uuid of the loaded order, empty when the column is null. A non-empty value makes
        /// fizetes build a kaszinovendegtipus record for the register hand-off.
        /// </summary>
        public string kaszinouuid = "";
        /// <summary>
        /// Filled by the host and keyed by kaszino uuid. When it is null or lacks the key, fizetes
        /// uses the uuid itself as the guest name and sends no grade.
        /// </summary>
        public Dictionary<string, kaszinotype> vendeguid = null;
        /// <summary>
        /// Copy of globals.aktszerviz taken during the header read; it is 0 when the column is null
        /// or cannot be converted.
        /// </summary>
        public double aktszervizz = 0;
        /// <summary>
        /// 0 by default. 1 when the header status is 1; 2 when status is not 1 but elonyugta_nyomdb
        /// has a value. Forced back to 0 for hazhozszallitase orders.
        /// </summary>
        public int zaroltasztal = 0;

        /// <summary>
        /// Read from asztal_rendeles.aktivelvitel (0 when null). Together with forditottszerviz 2
        /// it switches the service formula to the plain percentage of the rounded line total.
        /// </summary>
        public int aktivelvitel = 0;
        /// <summary>
        /// Set to true by asztalfeltoltes when asztal_id equals -gepid. It then selects the hazhoz
        /// label for asztaln and forces zaroltasztal to 0.
        /// </summary>
        public bool hazhozszallitase = false;
        /// <summary>
        /// -1 when the order has no active vip_ugyfel row; otherwise the szemelyzet column, 0 when
        /// that is null. A value of 1 makes fizetes skip both the register hand-off and the
        /// rendeles_kifizetes rows.
        /// </summary>
        public int viptipus = -1;
        /// <summary>
        /// ugyfelid of the joined vip_ugyfel row, or -1 when the join found no row. The join also
        /// finds no row when the customer has vipinaktiv set.
        /// </summary>
        public long vip_id = -1;
        /// <summary>
        /// Display name of the order. When it is still empty after the header read and asztal_id is
        /// non-zero, a second query fills it from asztal.nev. fizetes sends it to the register only
        /// for non-negative asztal_id values.
        /// </summary>
        public string asztaln = "";

        /// <summary>
        /// Error sink: hiba raises this event with a message and stack trace as its only argument.
        /// </summary>
        public delegate void hibavissza(object sender);
        public event hibavissza hibaa;
        /// <summary>
        /// Settings lookup by key and gepid, raised by bealvissza. fizetes uses it for keys such as
        /// "penztartipus", "kds" or "szernev" and compares the answers as strings.
        /// </summary>
        public delegate string beallitasokvissza(string str, long gepid);
        public event beallitasokvissza beall;

        /// <summary>
        /// Register hand-off used by fizetes for register types 3, 6 and 11. The returned object's
        /// siker, ujra, transzam and hiba fields decide whether fizetes retries, stops, or records
        /// the transaction number.
        /// </summary>
        public delegate prioreladasvalasztype prioreladas(termekgridtype_alap fizetgrid, List<fizetestype> fizetoeszkozok,
            ObservableCollection<afabonttype> afalist,
            double szamlaosszeg, string rendelesszam, double kerekites, double futardijbrutto,
            string asztal, int maradekkiutes, List<fizetestype> borravalo, double van_ugyfel_fizetes_pont, vivovalasz tranzakcioadatok, int visszajaro, long? szamlakid, object egyebinfo);
        public event prioreladas prioreladas_vissza;

        /// <summary>
        /// Hand-off for register type 10. It takes the same data as prioreladas except szamlakid,
        /// and visszajaro comes before tranzakcioadatok here, so the argument order differs between
        /// the two calls.
        /// </summary>
        public delegate prioreladasvalasztype bboxeladas(termekgridtype_alap fizetgrid, List<fizetestype> fizetoeszkozok,
             ObservableCollection<afabonttype> afalist,
            double szamlaosszeg, string rendelesszam, double kerekites, double futardijbrutto,
            string asztal, int maradekkiutes, List<fizetestype> borravalo, double van_ugyfel_fizetes_pont, int visszajaro, vivovalasz tranzakcioadatok, object egyebinfo);
        public event bboxeladas bboxeladas_vissza;


        /// <summary>
        /// SQL fragment inserted directly after WHERE and in front of the asztalrendelesid
        /// condition of the header query, so it must be empty or end with AND. The default admits
        /// status null, 1 and 3.
        /// </summary>
        private string statusszuro = " (status is null OR status = 1  OR status = 3) AND ";
        /// <summary>
        /// While 1, a header row with status 2 makes asztalfeltoltes return before reading
        /// anything. updatestatusszuro sets it to 0 for the rest of this instance's life.
        /// </summary>
        private int alapszuro = 1;


        /// <summary>
        /// Calls globals.init first and only then copies the arguments into globals and into
        /// fields, so these values are not cleared by that call. asztalrendelesid and alapbontas
        /// are only stored here; the database is not touched until asztalfeltoltes runs. Any
        /// exception is passed to hiba.
        /// </summary>
        public asztalfeltolt(long asztalrendelesid, int alapbontas, long gepid, int alappenzkerek, string myConnectionString, long userid, forgalommezoktype forgalommezok, long akthelyszin,
             long aktmunkanap, int forditottszerviz)
        {
            try
            {
                globals.init();
                // Publishes this instance through globals.asztalfeltolt, so other code reaching
                // globals finds the instance that owns the current order.
                globals.asztalfeltolt = this;
                // Allocates only the 100 slots. asztalfeltoltes creates the bucket objects, and
                // fizetes reads termekgrid[0] and fails if that slot is still null.
                termekgrid = new termekgridtype_alap[100];

                // asztalfeltoltes overwrites this value with the asztalrendelesid read back from
                // the header row, and fizetes uses it as the order to close.
                globals.asztalrendelesid = asztalrendelesid;
                globals.alapbontas = alapbontas;
                this.gepid = gepid;
                globals.userid = userid;
                globals.akthelyszin = akthelyszin;
                globals.aktmunkanap = aktmunkanap;
                globals.myConnectionString = myConnectionString;
                
                // Kept twice: the field drives the roundings in asztalfeltoltes, while the globals
                // copy drives those in fizetes and in the globals helpers.
                this.alappenzkerek = alappenzkerek;
                globals.alappenzkerek = alappenzkerek;
                this.forditottszerviz = forditottszerviz;
                // forgalommezok carries the last-used id of several tables. fizetes increments
                // these in memory and stores the new values in the szinkron table inside its
                // transaction.
                globals.forgalommezok = forgalommezok;
                
            }
            catch (Exception ex)
            {
                this.hiba(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds termekgrid for globals.asztalrendelesid. It reads the order header, then every
        /// non-cancelled line together with its modifiers, and adds each line's price, discount and
        /// service to its bucket. It returns early, with all buckets empty, when no header row
        /// passes statusszuro, or when the row has status 2 while alapszuro is 1. An exception in
        /// one line row is reported and that row is skipped; any other exception is reported
        /// through hiba and ends the load with the grid filled as far as it got.
        /// </summary>
        public void asztalfeltoltes()
        {
            try
            {
                // Reset before any return so an order that fails to load does not keep the flags
                // of the previous one.
                aktivelvitel = 0;
                zaroltasztal = 0;
                string kiosk_vonalkod = "";
                string mohuvonalkodok = "";
                // New bucket objects on every call, each tagged with its own index in vendeg_idx.
                // The following loop then zeroes the lists and totals, so totals never carry over
                // from a previous load.
                for (int ii = 0; ii < termekgrid.Length; ii++)
                {
                    termekgrid[ii] = new termekgridtype_alap();
                    termekgrid[ii].vendeg_idx = ii;
                }
                for (int ii = 0; ii < termekgrid.GetLength(0); ii++)
                {
                    termekgrid[ii].termekek.Clear();
                    termekgrid[ii].vendegar = 0;
                    termekgrid[ii].vendegkedvezmeny = 0;
                    termekgrid[ii].vendegszervizdij = 0;
                }
                string sql = "";

                using (MySqlConnection myConnection = new MySqlConnection(globals.myConnectionString))
                {
                    myConnection.Open();

                    // One header row: LEFT JOINs let an order load without a matching asztal or
                    // vip_ugyfel row. vipinaktiv IS NULL makes an inactive customer look like no
                    // customer, so vip_id comes back null. asztalnev falls back from nev to
                    // virt_nev to an empty string. ORDER BY kezdoido with LIMIT 1 picks the
                    // earliest row if several match.
                    sql = "select IFNULL(hazhoz_tipus, 0) as hazhoz_tipus, IFNULL(mohuvonalkodok, '') as mohuvonalkodok,  IFNULL(kiosk_vonalkod, '') as kiosk_vonalkod, IFNULL(aktivelvitel, 0) as aktivelvitel, status, elonyugta_penznem, "
                        + " hazhozfutar_id, hazhozcim_id,  asztalrendelesid, kedvezmeny_id, szervizdij, szekszam, IFNULL(IFNULL(nev, virt_nev), '') as asztalnev, ugyfelid as vip_id, IFNULL(vu1.szemelyzet, 0) as szemelyzet, "
                        + " vu1.kedvezmeny, status, elonyugta_nyomdb, IFNULL(aktiv_kor, -1) as aktiv_kor, IFNULL(kaszino_uuid, '') as kaszino_uuid, IFNULL(asztal_id, 0) as asztal_id "
                        + "   FROM asztal_rendeles "
                        + "  LEFT JOIN asztal ON asztal_id = asztalid "
                        + "   LEFT JOIN vip_ugyfel vu1 ON vu1.ugyfelid = vip_id AND vipinaktiv IS NULL "
                        + "   WHERE " + statusszuro + " asztalrendelesid = '" + globals.asztalrendelesid.ToString() + "' "
                        + "  ORDER BY kezdoido asc LIMIT 1";
                    using (MySqlCommand myCommand1 = new MySqlCommand(sql, myConnection))
                    {
                        using (MySqlDataReader myReader1 = myCommand1.ExecuteReader())
                        {
                            // Without a row the else branch returns, so the grid stays empty and
                            // no lines are read.
                            if (myReader1.HasRows)
                            {
                                myReader1.Read();
                                this.asztal_id = Convert.ToInt64(myReader1["asztal_id"].ToString());
                                this.kaszinouuid = myReader1["kaszino_uuid"].ToString();
                                kiosk_vonalkod = myReader1["kiosk_vonalkod"].ToString();
                                mohuvonalkodok = myReader1["mohuvonalkodok"].ToString();

                                // status 2 stops the load only while alapszuro is 1; after
                                // updatestatusszuro the same order loads normally.
                                if (!myReader1["status"].Equals(System.DBNull.Value))
                                {
                                    if(myReader1["status"].ToString() == "2" && this.alapszuro == 1)
                                    {
                                        return;
                                    }
                                }
                                // Read before the service totals are computed, because
                                // forditottszerviz 2 consults it for every line.
                                this.aktivelvitel = Convert.ToInt32(myReader1["aktivelvitel"]);
                                // Takes the id as stored in the row, so the line query and fizetes
                                // use exactly the key the header came from.
                                globals.asztalrendelesid = Convert.ToInt64(myReader1["asztalrendelesid"]);
                                // Service percentage as a plain number, e.g. 12.5 for 12.5 %. Null
                                // or an unconvertible value gives 0, which switches service off in
                                // every bucket total because each service step requires a non-zero
                                // percentage.
                                if (myReader1["szervizdij"].Equals(System.DBNull.Value))
                                {
                                    globals.aktszerviz = 0;
                                }
                                else
                                {
                                    try
                                    {
                                        globals.aktszerviz = Convert.ToDouble(myReader1["szervizdij"]);
                                    }
                                    catch
                                    {
                                        globals.aktszerviz = 0;
                                    }
                                }
                                this.aktszervizz = globals.aktszerviz;
                                // A null vip_id means no active customer. Both fields go back to
                                // -1, so viptipus cannot hold the value 1 that suppresses the
                                // register and the payment rows.
                                if(myReader1["vip_id"].Equals(System.DBNull.Value))
                                {
                                    this.vip_id = -1;
                                    this.viptipus = -1;
                                }
                                else
                                {
                                    this.vip_id = Convert.ToInt64(myReader1["vip_id"].ToString());
                                    this.viptipus = Convert.ToInt32(myReader1["szemelyzet"].ToString());
                                }
                                // Example: gepid 3 and asztal_id -3 set hazhozszallitase.
                                if (this.asztal_id == -1 * gepid) this.hazhozszallitase = true;
                                // The quick-receipt check comes first. Each special label is
                                // passed through globals.szava and then ekezetconvert_vissza;
                                // ordinary tables take the asztalnev column as read.
                                if (this.asztal_id == -100 * gepid) this.asztaln = globals.ekezetconvert_vissza(globals.szava("Gyors nyugta"));
                                else if (this.hazhozszallitase)
                                {
                                    this.asztaln = globals.ekezetconvert_vissza(globals.szava("Házhozszállítás"));
                                    try
                                    {
                                        int ii = 0;
                                        int.TryParse(myReader1["hazhoz_tipus"].ToString(), out ii);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                } else
                                {
                                    this.asztaln = myReader1["asztalnev"].ToString();
                                }
                                

                                
                                // zaroltasztal: status 1 gives 1. Otherwise a non-null
                                // elonyugta_nyomdb gives 2. A hazhozszallitase order always ends
                                // at 0 whatever the columns hold.
                                if (!myReader1["status"].Equals(System.DBNull.Value)) if (myReader1["status"].ToString() == "1") this.zaroltasztal = 1;
                                if(this.zaroltasztal == 0 && !myReader1["elonyugta_nyomdb"].Equals(System.DBNull.Value)) this.zaroltasztal = 2;
                                if (this.hazhozszallitase)this.zaroltasztal = 0;
                                // Order-level discount id kept in globals.aktkedvezmeny, -1 for
                                // none or for a value that fails conversion.
                                if (myReader1["kedvezmeny_id"].Equals(System.DBNull.Value))
                                {
                                    globals.aktkedvezmeny = -1;
                                }
                                else
                                {
                                    try
                                    {
                                        globals.aktkedvezmeny = Convert.ToInt64(myReader1["kedvezmeny_id"]);
                                    }
                                    catch
                                    {
                                        globals.aktkedvezmeny = -1;
                                    }
                                }


                                // Discount id of the joined vip customer, kept in
                                // globals.vip_aktkedvezmeny. -1 when absent or unconvertible.
                                if (myReader1["kedvezmeny"].Equals(System.DBNull.Value))
                                {
                                    globals.vip_aktkedvezmeny = -1;
                                }
                                else
                                {
                                    try
                                    {
                                        globals.vip_aktkedvezmeny = Convert.ToInt64(myReader1["kedvezmeny"]);
                                    }
                                    catch
                                    {
                                        globals.vip_aktkedvezmeny = -1;
                                    }
                                }
                                // Starting value only; the line loop raises it to the highest
                                // szek_id it meets.
                                if (myReader1["szekszam"].Equals(System.DBNull.Value))
                                {
                                    this.szekszam = 0;
                                }
                                else
                                {
                                    try
                                    {
                                        this.szekszam = Convert.ToInt32(myReader1["szekszam"]);
                                    }
                                    catch
                                    {
                                        this.szekszam = 0;
                                    }
                                }
                            }
                            else
                            {
                                // No header row passed the filter: nothing is loaded and asztaln,
                                // szekszam and the other header fields keep their previous values.
                                return;
                            }

                        }
                    }
                    // Second name lookup when the header gave an empty name. asztal_id 0 is
                    // skipped because it names no table.
                    if (this.asztaln == "")
                    {
                        if (this.asztal_id != 0)
                        {
                            sql = "SELECT nev FROM asztal WHERE asztalid = '" + this.asztal_id.ToString() + "'";
                            using (MySqlCommand myCommand1 = new MySqlCommand(sql, myConnection))
                            {
                                using (MySqlDataReader myReader1 = myCommand1.ExecuteReader())
                                {
                                    if (myReader1.HasRows)
                                    {
                                        myReader1.Read();
                                        this.asztaln = myReader1["nev"].ToString();
                                    }
                                }
                            }
                        }
                    }

                    // Lines are read only for a real order id. With -1 the else branch just
                    // fetches szekszam for the table.
                    if (globals.asztalrendelesid != -1)
                    {
                        // One row per line and per active modifier, because rendeles_modositok is
                        // LEFT JOINed with invalid IS NULL: a line with three modifiers appears
                        // three times. Lines with any non-empty storno_id other than 0 are left
                        // out. k1szaz, k2szaz and k3szaz are factors 1 - percent / 100, so 15 %
                        // gives 0.85. afa_ertek, repohar and termekszerviz prefer the line's own
                        // value over the product's. Ordering by rendelesido, menu_id and
                        // rendelesid keeps each line's rows adjacent, which the grouping loop
                        // needs.
                        sql = "SELECT rkapcsid, IFNULL(termek_nev, '') AS termek_nev, IFNULL(termek_db, 0) AS termek_db, IFNULL(termek_ar, 0) AS ar, IFNULL(szek_id, 0) AS szek_id, " +
                                            " IFNULL(elvitel, 0) as elvitel,  rendeles.termek_id AS termek_id, IFNULL(rendelesido, '') AS rendelesido, IFNULL(asztalrendelesid, '') AS asztalrendelesid,  "
                                                + "  rendelesid , ter_ki_id, IFNULL(kiszerelesnev, '') AS kiszereles, IFNULL(fizetve, '') AS fizetve,  "
                                                + "  IFNULL(fizetett_ar, '') AS fizetett_ar, IFNULL(modosito_osszeg, 0) AS modosito_osszeg, rendeles.menu_id,  "
                                                + "  IFNULL(rendeles.kedvezmeny_id, '') AS kedvezmeny_id, IFNULL(rendeles.kedvezmeny_osszeg, '') AS kedvezmeny_osszeg,  "
                                            + "  idoszakos_ar,  IFNULL(modositok, '') AS modositok,  "
                                                + "  IFNULL(extra_modos, '') AS extra_modos, IFNULL(nyomt, 0) AS nyomt, IFNULL(asztal_rendeles.kedvezmeny_id, '') AS asztal_kedv,  "
                                                + "  IFNULL(kategoriaid, '') AS kategoriaid, IFNULL(kategoriaszulo, '') AS kategoriaszulo, IFNULL(termek.kapkedvez, 1) AS kapkedvez,  "
                                                + "  IFNULL(kor_szam, -1) AS kor_szam, IFNULL(user.nev, '') AS unev, IFNULL(asztal_rendeles.vip_id, '') AS vip_id, IFNULL(vip_szemely.nev, '') AS "
                                                + "  vnev,  "
                                                + "  IFNULL(vip_ugyfel.kedvezmeny, '') AS vipkedv, IFNULL(szemelyzet, '') AS szemelyzet,1- IFNULL(K1.kedvezmeny_szazalek,0)/100 as k1szaz, "
                                                + " 1-IFNULL(K2.kedvezmeny_szazalek,0)/100 as k2szaz, rendeles.kedvezmeny_id as k2kedv, 1-IFNULL(K3.kedvezmeny_szazalek, 0)/100 as k3szaz, IFNULL(szervizdij, '') as szervizdij, "
                                                + " IFNULL(r_tarifa, '')  as tarifa,  "
                                                + "  tar_start, tar_ido, vevohivo, IFNULL(kds_megkapta, 0) as kds_megkapta,IFNULL(kds_kiadva, 0) as kds_kiadva, "
                                                + " IFNULL(rafaertek, afa_ertek) as afa_ertek, afa_ertek as eredetiafa , IFNULL(eafa_ertek, 27) as eafa_ertek,  "
                                                + " afaid,  rendeles.user_id, UNIX_TIMESTAMP(rendeles.rendelesido) as  felutesiido , " +
                                            " IFNULL(drs, 0) as drs, "
                                            + " rendelesmodositokid, modosito_id, modcsoportmod_id, IFNULL(mod_ar, 0) as mod_ar, mod_darab, modosito_nev, " +
                                            " IFNULL(modosito_tipus, 0) as modosito_tipus, IFNULL(modosito_mennyiseg, 0) as modosito_mennyiseg, IFNULL(rrepohar, IFNULL(repohar, 0)) as repohar, IFNULL(jegy, 0) as jegy, " +
                                            " IFNULL(rtermekszerviz,  IFNULL(termekszerviz, 0)) as termekszerviz , " +
                                            " IFNULL(kaszino_uuid, '') as kaszino_uuid " +
                                                                                " FROM " +
                                                                                 " asztal_rendeles"
                                                                                + " JOIN rendeles ON asztal_rendeles_id = asztalrendelesid "
                                                                                + " JOIN termek_kiszereles ON termekkiszerelesid = ter_ki_id " +
                                                                                  " JOIN kiszereles ON kiszereles_id = kiszerelesid " +
                                                                                  " JOIN termek ON rendeles.termek_id = termek.termekid  " +
                                                                                   " JOIN afa on afaid = termek.afa_id " +
                                                                                  " LEFT JOIN rendeles_modositok on rendeles_modositok.rendeles_id = rendelesid AND  rendeles_modositok.invalid IS NULL " +
                                                                                  " LEFT JOIN modositok ON modositoid = rendeles_modositok.modosito_id " +
                                                                                  " LEFT JOIN vip_ugyfel ON asztal_rendeles.vip_id = vip_ugyfel.ugyfelid   LEFT JOIN vip_szemely ON szemely_id = szemelyid    "
                                                + "  LEFT JOIN kedvezmeny_kategoria K1 ON K1.kedvezmeny_id = asztal_rendeles.kedvezmeny_id AND K1.kategoria_id = termek.szulo"
                                                + "  LEFT JOIN kedvezmeny_kategoria K2 ON K2.kedvezmeny_id = rendeles.kedvezmeny_id AND K2.kategoria_id = termek.szulo"
                                                + " LEFT JOIN kedvezmeny_kategoria K3 ON K3.kedvezmeny_id = vip_ugyfel.kedvezmeny AND K3.kategoria_id = termek.szulo "
                                                + " , kategoria, user "
                                                + "    WHERE user.userid = rendeles.user_id AND "
                                                + " szulo = kategoriaid AND "
                                                + " (storno_id ='' OR storno_id IS NULL or storno_ID = 0) "
                                                + "   AND termekkiszerelesid = ter_ki_id "
                                                + " AND asztalrendelesid = " + globals.asztalrendelesid.ToString() + " ORDER BY rendelesido, menu_id, rendelesid, modosito_nev";
                        using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection))
                        {
                            using (MySqlDataReader myReader = myCommand.ExecuteReader())
                            {
                                // termektomb is the line being assembled, vrendelesid its id and
                                // szek its szek_id. A line is added to its bucket only when the
                                // next line starts, or after the loop ends.
                                termekgridtyp_alap termektomb = null;
                                long vrendelesid = -1;
                                int szek = 0;
                                while (myReader.Read())
                                {
                                    // Each row has its own try, so a row with a bad value is
                                    // reported through hiba and the loop moves on to the next row.
                                    try
                                    {
                                        // A new rendelesid means the previous line is complete. It
                                        // is first placed into its bucket, then a fresh object is
                                        // started from the current row.
                                        if (Convert.ToInt64(myReader["rendelesid"]) != vrendelesid)
                                        {
                                            if (termektomb != null)
                                            {
                                                // alapbontas 1 puts every line into bucket 0.
                                                if (globals.alapbontas == 1)
                                                {
                                                    termekgrid[0].termekek.Add(termektomb);
                                                    // Only plain lines (menu_id null) and menu heads
                                                    // (menu_id equal to their own rendelesid) add to the
                                                    // totals. Menu component lines are listed in the
                                                    // bucket but not summed, so a menu's price counts
                                                    // once, through its head.
                                                    if ((termektomb.menu_id == termektomb.rendelesid) || (termektomb.menu_id == null))
                                                    {
                                                        // Adds the rounded line total; termekarmod 450 with
                                                        // darab 3 and alappenzkerek 0 adds 1350.
                                                        termekgrid[0].vendegar += Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                                                        // Discount is the rounded full total minus the
                                                        // rounded actual total: teljesarmod 500, termekarmod
                                                        // 450 and darab 3 give 1500 - 1350 = 150.
                                                        termekgrid[0].vendegkedvezmeny += Math.Round(termektomb.teljesarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero) - Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                                                        // Service applies only to lines with a positive
                                                        // price, termekszerviz 0 and a non-zero percentage.
                                                        // Refunds and zero-priced items never carry service.
                                                        if (termektomb.termekarmod > 0 && termektomb.termekszerviz == 0 && globals.aktszerviz != 0)
                                                        {
                                                            // Formula 0: the rounded line total times the
                                                            // percentage, left unrounded. A line of 1234 at 12.5
                                                            // % adds 154.25.
                                                            if (forditottszerviz == 0)
                                                            {
                                                                termekgrid[0].vendegszervizdij += Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero) * globals.aktszerviz / 100;
                                                            }
                                                            else if (forditottszerviz == 2 && aktivelvitel == 1)
                                                            {
                                                                termekgrid[0].vendegszervizdij += Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero) * globals.aktszerviz / 100;
                                                            }
                                                            else
                                                            {
                                                                // Difference of two rounded totals: for 1234 at 12.5
                                                                // %, round(1388.25) = 1388 minus 1234 adds 154,
                                                                // which is already rounded to alappenzkerek places.
                                                                termekgrid[0].vendegszervizdij += Math.Round(termektomb.termekarmod * termektomb.termekdarab * (1 + globals.aktszerviz / 100), alappenzkerek, MidpointRounding.AwayFromZero) - Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (globals.alapbontas == 2)
                                                {
                                                    // alapbontas 2 uses the szek value of the line being
                                                    // flushed. szek is overwritten only after this
                                                    // flush, at the start of the new line, so it still
                                                    // holds the finished line's szek_id.
                                                    termekgrid[szek].termekek.Add(termektomb);
                                                    if ((termektomb.menu_id == termektomb.rendelesid) || (termektomb.menu_id == null))
                                                    {
                                                        termekgrid[szek].vendegar += Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                                                        termekgrid[szek].vendegkedvezmeny += Math.Round(termektomb.teljesarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero) - Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                                                        if (termektomb.termekarmod > 0 && termektomb.termekszerviz == 0 && globals.aktszerviz != 0)
                                                        {
                                                            if (forditottszerviz == 0)
                                                            {
                                                                termekgrid[szek].vendegszervizdij += Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero) * globals.aktszerviz / 100;
                                                            }
                                                            else if (forditottszerviz == 2 && aktivelvitel == 1)
                                                            {
                                                                termekgrid[szek].vendegszervizdij += Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero) * globals.aktszerviz / 100;
                                                            }
                                                            else
                                                            {
                                                                termekgrid[szek].vendegszervizdij += Math.Round(termektomb.termekarmod * termektomb.termekdarab * (1 + globals.aktszerviz / 100), alappenzkerek, MidpointRounding.AwayFromZero) - Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (globals.alapbontas == 3)
                                                {
                                                    // alapbontas 3 files the line under kor_szam + 1:
                                                    // kor_szam -1, the IFNULL default, lands in bucket 0
                                                    // and kor_szam 0 in bucket 1.
                                                    termekgrid[termektomb.kor_szam + 1].termekek.Add(termektomb);
                                                    if ((termektomb.menu_id == termektomb.rendelesid) || (termektomb.menu_id == null))
                                                    {
                                                        termekgrid[termektomb.kor_szam + 1].vendegar += Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                                                        termekgrid[termektomb.kor_szam + 1].vendegkedvezmeny += Math.Round(termektomb.teljesarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero) - Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                                                        if (termektomb.termekarmod > 0 && termektomb.termekszerviz == 0 && globals.aktszerviz != 0)
                                                        {
                                                            if (forditottszerviz == 0)
                                                            {
                                                                termekgrid[termektomb.kor_szam + 1].vendegszervizdij += Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero) * globals.aktszerviz / 100;
                                                            }
                                                            else if (forditottszerviz == 2 && aktivelvitel == 1)
                                                            {
                                                                termekgrid[termektomb.kor_szam + 1].vendegszervizdij += Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero) * globals.aktszerviz / 100;
                                                            }
                                                            else
                                                            {
                                                                termekgrid[termektomb.kor_szam + 1].vendegszervizdij += Math.Round(termektomb.termekarmod * termektomb.termekdarab * (1 + globals.aktszerviz / 100), alappenzkerek, MidpointRounding.AwayFromZero) - Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Every per-line field is taken from the first row of
                                            // the group. The later rows of the same rendelesid
                                            // only contribute modifiers.
                                            termektomb = new termekgridtyp_alap();
                                            vrendelesid = Convert.ToInt64(myReader["rendelesid"]);
                                            szek = Convert.ToInt32(myReader["szek_id"]);
                                            // szekszam ends as the highest szek_id of any line, or
                                            // the header value if that is higher.
                                            if (szek > this.szekszam) this.szekszam = szek;
                                            termektomb.afaid = Convert.ToInt64(myReader["afaid"]);
                                            termektomb.repohar = Convert.ToInt32(myReader["repohar"]);
                                            
                                            termektomb.jegy = Convert.ToInt32(myReader["jegy"]);
                                            termektomb.termekszerviz = Convert.ToInt32(myReader["termekszerviz"]);
                                            termektomb.elviteles = Convert.ToInt32(myReader["elvitel"]);
                                            termektomb.drs = Convert.ToInt32(myReader["drs"]);
                                            termektomb.kor_szam = Convert.ToInt32(myReader["kor_szam"]);
                                            // Text fields pass through globals.ekezetconvert on
                                            // the way in; the receipt code converts them back with
                                            // ekezetconvert_vissza before printing.
                                            termektomb.extramodos =globals.ekezetconvert(myReader["extra_modos"].ToString());
                                            termektomb.afa_ertek = Convert.ToDouble(myReader["afa_ertek"]);
                                            termektomb.termekdarab = Convert.ToDouble(myReader["termek_db"]);
                                            termektomb.rendelesid = Convert.ToInt64(myReader["rendelesid"]);
                                            termektomb.termekid = Convert.ToInt64(myReader["termek_id"]);
                                            termektomb.termeknev = globals.ekezetconvert(myReader["termek_nev"].ToString());
                                            termektomb.kiszerelesnev = myReader["kiszereles"].ToString();
                                            termektomb.szulo = Convert.ToInt64(myReader["kategoriaid"]);
                                            termektomb.kapkedvez = Convert.ToInt32(myReader["kapkedvez"]);

                                            // A null rendeles.kedvezmeny_id becomes a null
                                            // kedvezmeny_id rather than 0.
                                            if (myReader["k2kedv"].Equals(System.DBNull.Value))
                                            {
                                                termektomb.kedvezmeny_id = null;
                                            }
                                            else
                                            {
                                                termektomb.kedvezmeny_id = Convert.ToInt64(myReader["k2kedv"]);
                                            }
                                            termektomb.fokat = Convert.ToInt64(myReader["kategoriaszulo"]);
                                            // Factor from the line's own discount (K2 join). It is
                                            // 1 when the line has no discount or the discount has
                                            // no entry for the product's category.
                                            termektomb.kedvezmeny_szaz = Convert.ToDouble(myReader["k2szaz"]);
                                            termektomb.termekkiszerelesid = Convert.ToInt64(myReader["ter_ki_id"]);
                                            // Full unit price, kept to two more decimals than
                                            // money totals: with alappenzkerek 0, 123.456 becomes
                                            // 123.46.
                                            termektomb.teljesar = Math.Round(Convert.ToDouble(myReader["ar"]), alappenzkerek + 2, MidpointRounding.AwayFromZero);
                                            if (myReader["menu_id"].Equals(System.DBNull.Value))
                                            {
                                                termektomb.menu_id = null;
                                            }
                                            else
                                            {
                                                termektomb.menu_id = Convert.ToInt64(myReader["menu_id"]);
                                            }
                                            if (myReader["rkapcsid"].Equals(System.DBNull.Value))
                                            {
                                                termektomb.rkapcsid = null;
                                            }
                                            else
                                            {
                                                termektomb.rkapcsid = Convert.ToInt64(myReader["rkapcsid"]);
                                            }

                                            
                                            // A non-empty fizetett_ar means a paid price is
                                            // already stored, and termekar is derived from it
                                            // instead of from the list price. For g and dkg the
                                            // modifier amount is divided by darab before the
                                            // subtraction: fizetett_ar 10, modosito_osszeg 200 and
                                            // darab 250 give 10 - 0.8 = 9.2. This rounding uses
                                            // the default to-even midpoint rule.
                                            if (myReader["fizetett_ar"].ToString() != "")
                                            {
                                                if (termektomb.kiszerelesnev == "g" || termektomb.kiszerelesnev == "dkg")
                                                {
                                                    termektomb.termekar = Math.Round(Convert.ToDouble(myReader["fizetett_ar"]) - Convert.ToDouble(myReader["modosito_osszeg"]) / termektomb.termekdarab, alappenzkerek + 2);
                                                    
                                                }
                                                else
                                                {
                                                    termektomb.termekar = Math.Round(Convert.ToDouble(myReader["fizetett_ar"]) - Convert.ToDouble(myReader["modosito_osszeg"]), alappenzkerek + 2);
                                                    
                                                }
                                            }
                                            else
                                            if (termektomb.menu_id == termektomb.rendelesid || termektomb.menu_id == null)
                                            {

                                                termektomb.termekar = globals.kedvezmenycheck(Convert.ToDouble(myReader["ar"]), termektomb.termekid, termektomb.szulo, termektomb.kedvezmeny_szaz, termektomb.kapkedvez, termektomb);
                                                // A period price replaces the computed one only when
                                                // lower and only for products with kapkedvez 1: 480
                                                // after discount and an idoszakos_ar of 450 give
                                                // 450.
                                                if (!myReader["idoszakos_ar"].Equals(System.DBNull.Value) && termektomb.kapkedvez == 1)
                                                {
                                                    double idoszakosar = Convert.ToDouble(myReader["idoszakos_ar"]);
                                                    if (idoszakosar < termektomb.termekar) termektomb.termekar = idoszakosar;
                                                }
                                            }
                                            else
                                            {
                                                // Unpaid menu components keep their full price; the
                                                // menu's charge is split across them only when
                                                // fizetes writes fizetett_ar.
                                                termektomb.termekar = termektomb.teljesar;
                                            }
                                            // An empty tarifa clears all three tariff fields.
                                            // Otherwise tar_ido and tar_start are each null or
                                            // parsed separately, and tarifa keeps the text.
                                            if (myReader["tarifa"].ToString() == "")
                                            {
                                                termektomb.tarifa = null;
                                                termektomb.tar_ido = null;
                                                termektomb.tar_start = null;
                                            }
                                            else
                                            {
                                                if (myReader["tar_ido"].Equals(System.DBNull.Value)) termektomb.tar_ido = null;
                                                else termektomb.tar_ido = Convert.ToInt32(myReader["tar_ido"].ToString());
                                                if (myReader["tar_start"].Equals(System.DBNull.Value)) termektomb.tar_start = null;
                                                else termektomb.tar_start = Convert.ToInt32(myReader["tar_start"].ToString());
                                                termektomb.tarifa = myReader["tarifa"].ToString();
                                            }
                                            termektomb.nyomt = Convert.ToInt32(myReader["nyomt"]);
                                            termektomb.userid = Convert.ToInt64(myReader["user_id"]);

                                            // felutesiido holds seconds since the Unix epoch, from
                                            // UNIX_TIMESTAMP in the query.
                                            termektomb.felutesiido = Convert.ToInt64(myReader["felutesiido"]);
                                            termektomb.rendelesiido = Convert.ToDateTime(myReader["rendelesido"]);
                                            termektomb.usernev = globals.ekezetconvert(myReader["unev"].ToString());
                                            // Name shown for the line: product name and kiszereles
                                            // joined by one space.
                                            termektomb.termeknev_teljes = termektomb.termeknev + " " + termektomb.kiszerelesnev;
                                        }

                                        // Runs for every row of a group, the first included. A
                                        // modosito_id already on the line adds its mod_darab to
                                        // the existing entry, so two rows for modifier 7 with
                                        // darab 1 and 2 become one entry with darab 3. The name,
                                        // price, type and quantity come from the first row met.
                                        if (!myReader["rendelesmodositokid"].Equals(System.DBNull.Value))
                                        {

                                            int modvan = 0;
                                            long modid = Convert.ToInt64(myReader["modosito_id"]);
                                            // The search stops at the first match, so each
                                            // modosito_id appears at most once per line.
                                            for (int mm = 0; mm < termektomb.modositok.Count && modvan == 0; mm++)
                                            {
                                                if (termektomb.modositok[mm].modositoid == modid)
                                                {

                                                    termektomb.modositok[mm].modosito_darab += Convert.ToInt32(myReader["mod_darab"]);
                                                    modvan = 1;
                                                }
                                            }
                                            if (modvan == 0)
                                            {
                                                modositokgridtype mod = new modositokgridtype();
                                                mod.modosito_nev = globals.ekezetconvert(myReader["modosito_nev"].ToString());
                                                mod.modosito_teljesar = Convert.ToDouble(myReader["mod_ar"]);
                                                mod.modosito_darab = Convert.ToInt32(myReader["mod_darab"]);
                                                mod.modosito_tipus = Convert.ToInt32(myReader["modosito_tipus"]);
                                                mod.modosito_mennyiseg = Convert.ToDouble(myReader["modosito_mennyiseg"]);
                                                mod.modositoid = modid;
                                                termektomb.modositok.Add(mod);
                                            }
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        this.hiba(ex.Message + ex.StackTrace);
                                    }
                                }
                                // The loop flushes a line only when a later rendelesid appears, so
                                // the last line is placed here. An exception in this step reaches
                                // the outer catch, not the per-row one.
                                if (termektomb != null)
                                {
                                    // Same placement and totals as inside the loop, applied to the
                                    // last line.
                                    if (globals.alapbontas == 1)
                                    {
                                        termekgrid[0].termekek.Add(termektomb);
                                        if ((termektomb.menu_id == termektomb.rendelesid) || (termektomb.menu_id == null))
                                        {
                                            termekgrid[0].vendegar += Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                                            termekgrid[0].vendegkedvezmeny += Math.Round(termektomb.teljesarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero) - Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                                            if (termektomb.termekarmod > 0 && termektomb.termekszerviz == 0 && globals.aktszerviz != 0)
                                            {
                                                if (forditottszerviz == 0)
                                                {
                                                    termekgrid[0].vendegszervizdij += Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero) * globals.aktszerviz / 100;
                                                }
                                                else if (forditottszerviz == 2 && aktivelvitel == 1)
                                                {
                                                    termekgrid[0].vendegszervizdij += Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero) * globals.aktszerviz / 100;
                                                }
                                                else
                                                {
                                                    termekgrid[0].vendegszervizdij += Math.Round(termektomb.termekarmod * termektomb.termekdarab * (1 + globals.aktszerviz / 100), alappenzkerek, MidpointRounding.AwayFromZero) - Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                                                }
                                            }
                                        }
                                    }
                                    else if (globals.alapbontas == 2)
                                    {
                                        termekgrid[szek].termekek.Add(termektomb);
                                        if ((termektomb.menu_id == termektomb.rendelesid) || (termektomb.menu_id == null))
                                        {
                                            termekgrid[szek].vendegar += Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                                            termekgrid[szek].vendegkedvezmeny += Math.Round(termektomb.teljesarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero) - Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                                            if (termektomb.termekarmod > 0 && termektomb.termekszerviz == 0 && globals.aktszerviz != 0)
                                            {
                                                if (forditottszerviz == 0)
                                                {
                                                    termekgrid[szek].vendegszervizdij += Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero) * globals.aktszerviz / 100;
                                                }
                                                else if (forditottszerviz == 2 && aktivelvitel == 1)
                                                {
                                                    termekgrid[szek].vendegszervizdij += Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero) * globals.aktszerviz / 100;
                                                }
                                                else
                                                {
                                                    termekgrid[szek].vendegszervizdij += Math.Round(termektomb.termekarmod * termektomb.termekdarab * (1 + globals.aktszerviz / 100), alappenzkerek, MidpointRounding.AwayFromZero) - Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                                                }
                                            }
                                        }
                                    }
                                    else if (globals.alapbontas == 3)
                                    {
                                        termekgrid[termektomb.kor_szam + 1].termekek.Add(termektomb);
                                        if ((termektomb.menu_id == termektomb.rendelesid) || (termektomb.menu_id == null))
                                        {
                                            termekgrid[termektomb.kor_szam + 1].vendegar += Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                                            termekgrid[termektomb.kor_szam + 1].vendegkedvezmeny += Math.Round(termektomb.teljesarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero) - Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                                            if (termektomb.termekarmod > 0 && termektomb.termekszerviz == 0 && globals.aktszerviz != 0)
                                            {
                                                if (forditottszerviz == 0)
                                                {
                                                    termekgrid[termektomb.kor_szam + 1].vendegszervizdij += Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero) * globals.aktszerviz / 100;
                                                }
                                                else if (forditottszerviz == 2 && aktivelvitel == 1)
                                                {
                                                    termekgrid[termektomb.kor_szam + 1].vendegszervizdij += Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero) * globals.aktszerviz / 100;
                                                }
                                                else
                                                {
                                                    termekgrid[termektomb.kor_szam + 1].vendegszervizdij += Math.Round(termektomb.termekarmod * termektomb.termekdarab * (1 + globals.aktszerviz / 100), alappenzkerek, MidpointRounding.AwayFromZero) - Math.Round(termektomb.termekarmod * termektomb.termekdarab, alappenzkerek, MidpointRounding.AwayFromZero);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else 
                    {
                        // Without an order, szekszam comes from the table's own szek column. The
                        // quick-receipt table and a missing asztal row both give 0.
                        if(this.asztal_id == -100 * gepid)
                        {
                            this.szekszam = 0;
                        }
                        else
                        {


                            sql = "SELECT IFNULL(szek, 0) as szek FROM asztal WHERE asztalid = '" + this.asztal_id.ToString() + "'";
                            using (MySqlCommand myCommand1 = new MySqlCommand(sql, myConnection))
                            {
                                using (MySqlDataReader myReader1 = myCommand1.ExecuteReader())
                                {
                                    if (myReader1.HasRows)
                                    {
                                        myReader1.Read();
                                        this.szekszam = Convert.ToInt32(myReader1["szek"]);
                                    }
                                    else
                                    {
                                        this.szekszam = 0;
                                    }
                                }
                            }
                        }
                    }



                }
            }
            catch (Exception ex)
            {
                // Reports through the instance's hibaa event. The grid keeps whatever was added
                // before the failure.
                this.hiba(ex.Message + ex.StackTrace);

            }
            finally
            {

            }
        }

        

        /// <summary>
        /// Replaces the header filter and turns off the status-2 early return for every later
        /// asztalfeltoltes call on this instance. The string is inserted into the SQL text
        /// unchanged right before the asztalrendelesid condition, so it must be empty or end with
        /// AND followed by a space.
        /// </summary>
        public void updatestatusszuro(string ujszuro)
        {
            this.alapszuro = 0;
            this.statusszuro = ujszuro;
        }

        /// <summary>
        /// Forwards text to the hibaa subscribers. With none attached the message is dropped and
        /// nothing is thrown.
        /// </summary>
        public void hiba (string str)
        {
            if (hibaa != null)
            {
                hibaa(str);
            }
        }
        /// <summary>
        /// Asks the host for a setting. Without a subscriber the answer is an empty string, which
        /// the callers treat as not set. With several subscribers the last one's result is
        /// returned, as for any multicast delegate. Each call raises the event again, so repeated
        /// checks of one key query the host each time.
        /// </summary>
        public string bealvissza(string str, long gepid)
        {
            if (beall != null)
            {
                return beall(str, gepid);
            }
            return "";
        }

        /// <summary>
        /// Passes the sale to the register subscriber and returns its answer. A null result,
        /// including when no subscriber is attached, makes fizetes go on without a register
        /// receipt.
        /// </summary>
        public prioreladasvalasztype prioreladas_visszaa(termekgridtype_alap fizetgrid, List<fizetestype> fizetoeszkozok, ObservableCollection<afabonttype> afalist,
            double szamlaosszeg, string rendelesszam, double kerekites, double futardijbrutto,
            string asztal, int maradekkiutes, List<fizetestype> borravalo, double van_ugyfel_fizetes_pont, vivovalasz tranzakcioadatok, int visszajaro, long? szamlakid, object egyebinfo)
        {
            if (prioreladas_vissza != null)
            {
                return (prioreladas_vissza(fizetgrid, fizetoeszkozok, afalist,
                     szamlaosszeg, rendelesszam, kerekites, futardijbrutto, asztal, maradekkiutes, borravalo, van_ugyfel_fizetes_pont, tranzakcioadatok, visszajaro, szamlakid, egyebinfo));
            }
            return null;
        }
        /// <summary>
        /// Same as prioreladas_visszaa for register type 10; returns null without a subscriber.
        /// </summary>
        public prioreladasvalasztype bboxeladas_visszaa(termekgridtype_alap fizetgrid, List<fizetestype> fizetoeszkozok, ObservableCollection<afabonttype> afalist,
            double szamlaosszeg, string rendelesszam, double kerekites, double futardijbrutto,
            string asztal, int maradekkiutes, List<fizetestype> borravalo, double van_ugyfel_fizetes_pont, int visszajaro, vivovalasz tranzakcioadatok, object egyebinfo)
        {
            if (bboxeladas_vissza != null)
            {
                return (bboxeladas_vissza(fizetgrid, fizetoeszkozok, afalist, szamlaosszeg,
                    rendelesszam, kerekites, futardijbrutto, asztal, maradekkiutes, borravalo, van_ugyfel_fizetes_pont, visszajaro, tranzakcioadatok, egyebinfo));
            }
            return null;
        }

        /// <summary>
        /// Settles the whole loaded order with the single payment method fizetoeszkozid. Line items
        /// come from bucket 0 of termekgrid, while the amount due sums all 100 buckets. It applies
        /// discount pseudo-payments, optionally calls a register, and then writes everything in one
        /// transaction with up to three attempts. Every exception ends up reported through hiba or
        /// globals.hiba; none reaches the caller.
        /// </summary>
        public void fizetes(long fizetoeszkozid)
        {

            try
            {



                string sql = "";
                // Only bucket 0 is used for the line items, the discount split, the receipt text
                // and the rendeles updates.
                termekgridtype_alap fizetgrid = termekgrid[0];
                // reszfizetes, elvitel and kerekites start at 0 in this method and are not changed
                // afterwards. They still select branches below, such as the tip heading and the
                // closing log.
                int reszfizetes = 0;
                int elvitel = 0;
                double kerekites = 0;
                double vegossz = 0;
                double vendegfizetesvegosszeg = 0;
                double vendegfizetesszerviz = 0;
                // Sums every bucket, so with alapbontas 2 or 3 the total covers lines that are not
                // in bucket 0.
                for (int ii = 0; ii < termekgrid.Length; ii++)
                {
                    vendegfizetesvegosszeg += termekgrid[ii].vendegar;
                    vendegfizetesszerviz += termekgrid[ii].vendegszervizdij;
                }
                // The amount due is the discounted goods plus service.
                vegossz = vendegfizetesvegosszeg + vendegfizetesszerviz;
                // One payment entry for the full amount at exchange rate 1. The discount step
                // below may remove it.
                List<fizetestype> fizetoeszkozok = new List<fizetestype>();
                fizetestype ujfizetoeszkoz = new fizetestype();
                ujfizetoeszkoz.penznem = fizetoeszkozid;
                ujfizetoeszkoz.osszeg = vegossz;
                ujfizetoeszkoz.arfolyam = 1;
                fizetoeszkozok.Add(ujfizetoeszkoz);



                List<fizetestype> borravalo = new List<fizetestype>();



                string futardijmegnevezes = "";
               

                double repoharvissza = 0;
                for (int ii = 0; ii < fizetgrid.termekek.Count; ii++)
                {
                    if (fizetgrid.termekek[ii].termekarmod < 0)
                    {
                        if (fizetgrid.termekek[ii].repohar == 1)
                        {
                            repoharvissza += fizetgrid.termekek[ii].termekarmod * fizetgrid.termekek[ii].termekdarab;
                        }

                    }
                }
                // Service is recomputed here from bucket 0 with the plain percentage formula,
                // whatever forditottszerviz is. Lines of 1000 and 2345 at 10 % give 100 + 234.5 =
                // 334.5, rounded away from zero to 335.
                double szervizosszeg = 0;
                double kedvezmenyezotermek = 0;
                int utolsokedvezmenyezoindex = -1;



                // Discountable base: rounded totals of plain lines and menu heads with a positive
                // price and kapkedvez 1. The index of the last such line is kept to absorb the
                // rounding remainder later.
                for (int ii = 0; ii < fizetgrid.termekek.Count; ii++)
                {
                    if ((fizetgrid.termekek[ii].menu_id == fizetgrid.termekek[ii].rendelesid) || (fizetgrid.termekek[ii].menu_id == null))
                    {
                        if (fizetgrid.termekek[ii].termekarmod > 0 && fizetgrid.termekek[ii].termekszerviz == 0) szervizosszeg += Math.Round(fizetgrid.termekek[ii].termekarmod * fizetgrid.termekek[ii].termekdarab, globals.alappenzkerek, MidpointRounding.AwayFromZero) * globals.aktszerviz / 100;
                        if (fizetgrid.termekek[ii].termekarmod > 0)
                        {
                            if (fizetgrid.termekek[ii].kapkedvez == 1)
                            {
                                utolsokedvezmenyezoindex = ii;
                                kedvezmenyezotermek += Math.Round(fizetgrid.termekek[ii].termekarmod * fizetgrid.termekek[ii].termekdarab, globals.alappenzkerek, MidpointRounding.AwayFromZero);
                            }
                        }
                    }
                }
                // Rounded once after summing, so the per-line fractions (234.5 in the example) are
                // not rounded one by one.
                if (szervizosszeg > 0)
                {
                    szervizosszeg = Math.Round(szervizosszeg, globals.alappenzkerek, MidpointRounding.AwayFromZero);
                }

                double utolsokedvezmenycsokkentes = 0;

                // Payment entries with penznem -1000000 are taken out of the list and counted as a
                // discount instead. Walking backwards keeps the indexes of unvisited entries valid
                // during RemoveAt. With the single entry built above this happens only when
                // fizetoeszkozid is -1000000; then the whole amount due becomes the discount and
                // no payment entry is left.
                for (int ii = fizetoeszkozok.Count - 1; ii >= 0; ii--)
                {
                    if (fizetoeszkozok[ii].penznem == -1000000)
                    {
                        utolsokedvezmenycsokkentes += fizetoeszkozok[ii].osszeg;
                        fizetoeszkozok.RemoveAt(ii);
                    }
                }

                // A discount larger than the discountable goods, but covered by goods plus
                // service, has its excess taken from the service. With goods 1000, service 100 and
                // a discount of 1100: service drops to 0, vegossz to 1000, and the discount is
                // capped at 1000 for the next step.
                if ((kedvezmenyezotermek < utolsokedvezmenycsokkentes) && (kedvezmenyezotermek + szervizosszeg >= utolsokedvezmenycsokkentes))
                {
                    szervizosszeg = szervizosszeg - (utolsokedvezmenycsokkentes - kedvezmenyezotermek);
                    vegossz = vegossz - (utolsokedvezmenycsokkentes - kedvezmenyezotermek);
                    utolsokedvezmenycsokkentes = utolsokedvezmenycsokkentes - (utolsokedvezmenycsokkentes - kedvezmenyezotermek);
                }
                // Subtracts the discount from vegossz and spreads it over the discountable lines
                // in proportion to their totals. With a discount of 300 over line A (termekarmod
                // and termekar 500, darab 2) and line B (2000, darab 1, last): A's share is
                // round(300 × 1000 / 3000) = 100, so A drops to 450 per unit. B takes the
                // remaining 200 and drops to 1800.
                if ((kedvezmenyezotermek >= utolsokedvezmenycsokkentes) && (kedvezmenyezotermek != 0 && utolsokedvezmenycsokkentes > 0))
                {
                    vegossz -= utolsokedvezmenycsokkentes;
                    double osszehvetelkedvezaranyos = utolsokedvezmenycsokkentes;
                    double osszkedveff = 0;

                    for (int ii = 0; ii < fizetgrid.termekek.Count; ii++)
                    {
                        // Every plain line or menu head with kapkedvez 1 takes part in the split.
                        if ((fizetgrid.termekek[ii].kapkedvez == 1) && (fizetgrid.termekek[ii].menu_id == fizetgrid.termekek[ii].rendelesid || fizetgrid.termekek[ii].menu_id == null))
                        {
                            // The last discountable line takes whatever the rounded shares left
                            // over, so the shares always add up to exactly the discount.
                            if (ii == utolsokedvezmenyezoindex)
                            {
                                int plusz1 = 0;
                                if (fizetgrid.termekek[ii].termekar > 0) plusz1 = 1;
                                fizetgrid.termekek[ii].termekar = fizetgrid.termekek[ii].termekar - (((osszehvetelkedvezaranyos) - osszkedveff) / fizetgrid.termekek[ii].termekdarab);
                                // A price that started positive is clamped at 0 instead of going
                                // negative when its share exceeds it.
                                if (plusz1 == 1 && fizetgrid.termekek[ii].termekar < 0) fizetgrid.termekek[ii].termekar = 0;

                            }
                            else
                            {
                                int plusz1 = 0;
                                if (fizetgrid.termekek[ii].termekar > 0) plusz1 = 1;
                                // Shares are rounded to whole units with the default to-even rule,
                                // independent of alappenzkerek; a share of 2.5 becomes 2.
                                double ar = Math.Round(((osszehvetelkedvezaranyos) * fizetgrid.termekek[ii].termekarmod * fizetgrid.termekek[ii].termekdarab) / kedvezmenyezotermek, 0);
                                osszkedveff += ar;
                                fizetgrid.termekek[ii].termekar = fizetgrid.termekek[ii].termekar - (ar / fizetgrid.termekek[ii].termekdarab);
                                if (plusz1 == 1 && fizetgrid.termekek[ii].termekar < 0) fizetgrid.termekek[ii].termekar = 0;
                            }
                        }
                    }
                }



                // Without an open workday fizetes stops here, before any register call or database
                // write.
                if (globals.aktmunkanap == -1) return;
                long mid = globals.aktmunkanap;
                string fpklda = "";

                string otpklda = "";
                string vivoklda = "";


                string hpklda = "";
                string vfpklda = "";
                string rendeles_szamlak_id = "";
                // Comma-separated rendelesid list of bucket 0, e.g. "15,16,21". The afa helpers
                // below read it; an empty bucket ends the payment here.
                for (int ii = 0; ii < fizetgrid.termekek.Count; ii++)
                {
                    rendeles_szamlak_id += (rendeles_szamlak_id == "" ? "" : ",") + fizetgrid.termekek[ii].rendelesid.ToString();
                }
                if (rendeles_szamlak_id == "") return;
                string priortranzam = "";
                prioreladasvalasztype penztarvalasz = null;

                // The register is called only for types 3, 6, 8, 9, 10, 11 and 13, a non-empty
                // vonalkodpenztarport, a viptipus other than 1, and a non-zero amount. Type 11 is
                // called for a zero amount as well.
                if ((bealvissza("penztartipus", gepid) == "3" || bealvissza("penztartipus", gepid) == "6" || bealvissza("penztartipus", gepid) == "11" || bealvissza("penztartipus", gepid) == "8" || bealvissza("penztartipus", gepid) == "9" || bealvissza("penztartipus", gepid) == "13" || bealvissza("penztartipus", gepid) == "10") &&
                    (bealvissza("vonalkodpenztarport", gepid) != "") && (viptipus != 1) && (vegossz != 0 || (vegossz == 0 && bealvissza("penztartipus", gepid) == "11")))
                {

                    int prioremgy = 0;
                    string prioreszam = "";
                    int szamlainvoiced = 0;
                    try
                    {
                        prioreszam = "";
                        using (MySqlConnection myConnection = new MySqlConnection(globals.myConnectionString))
                        {
                            myConnection.Open();

                            // invoiced is read only when rendeles_szam is non-empty; a non-zero
                            // value skips the register loop entirely. A failed read is reported,
                            // and the loop then runs with an empty order number and invoiced 0.
                            sql = "SELECT IFNULL(rendeles_szam, '') as rendeles_szam, IFNULL(invoiced, 0) as invoiced FROM asztal_rendeles WHERE asztalrendelesid  = '" + globals.asztalrendelesid.ToString() + "'";
                            using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection))
                            {
                                using (MySqlDataReader myReader = myCommand.ExecuteReader())
                                {
                                    if (myReader.HasRows)
                                    {
                                        myReader.Read();
                                        if (myReader["rendeles_szam"].ToString().Trim() != "")
                                        {
                                            prioreszam = myReader["rendeles_szam"].ToString();
                                            int.TryParse(myReader["invoiced"].ToString(), out szamlainvoiced);
                                        }
                                    }
                                }
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        globals.hiba(ex.Message + ex.StackTrace);
                    }
                    // Repeats until the register succeeds. It stops early when the register
                    // reports a failure with ujra == 0, and in that case nothing is written to the
                    // database. With no answer (no subscriber, or types 8, 9 and 13, which have no
                    // hand-off here) the payment goes on without a register receipt.
                    while (prioremgy == 0 && szamlainvoiced == 0)
                    {
                        // Negative asztal_id values (the special delivery and quick-receipt ids)
                        // are sent to the register with an empty table name.
                        string asztalnev = "";
                        if (!(asztal_id < 0)) asztalnev = asztaln;

                        // Guest record only for orders with a kaszino uuid. The name is lastname
                        // and firstname from vendeguid, or the uuid itself when there is no entry.
                        kaszinovendegtipus kvendeg = null;
                        if (kaszinouuid != "")
                        {
                            kvendeg = new kaszinovendegtipus();
                            kvendeg.uid = kaszinouuid;
                            if (vendeguid != null)
                            {
                                if (vendeguid.ContainsKey(kaszinouuid))
                                {
                                    kvendeg.nev = vendeguid[kaszinouuid].lastname + " " + vendeguid[kaszinouuid].firstname;
                                    kvendeg.grade = vendeguid[kaszinouuid].grade;
                                }
                                else
                                {
                                    kvendeg.nev = kaszinouuid;
                                }
                            }
                            else
                            {
                                kvendeg.nev = kaszinouuid;
                            }

                        }


                        // Types 8, 9 and 13 make no call here, so penztarvalasz stays null on the
                        // first pass and the loop ends at the null check.
                        if (bealvissza("penztartipus", gepid) == "8")
                        {
                        }
                        else if (bealvissza("penztartipus", gepid) == "10")
                        {
                            penztarvalasz = bboxeladas_visszaa(fizetgrid, fizetoeszkozok, globals.afabontas(fizetgrid, globals.aktszerviz, szervizosszeg, globals.alappenzkerek, bealvissza("szernev", gepid),
                                bealvissza("szervizafa", gepid)), vegossz, prioreszam, kerekites, 0, asztalnev, 0, borravalo, 0, elvitel, null, kvendeg);
                        }
                        else if (bealvissza("penztartipus", gepid) == "9")
                        {
                        }
                        else if (bealvissza("penztartipus", gepid) == "13")
                        {
                        }
                        else
                        {


                            // The receipt id passed here is the next counter value. It matches the
                            // szamlakid taken below only if no other receipt is taken in between.
                            penztarvalasz = prioreladas_visszaa(fizetgrid, fizetoeszkozok, globals.afabontas(fizetgrid, globals.aktszerviz, szervizosszeg, globals.alappenzkerek, bealvissza("szernev", gepid),
                                bealvissza("szervizafa", gepid)), vegossz, prioreszam, kerekites, 0, asztalnev, 0, borravalo, 0, null, elvitel, globals.forgalommezok.rendeles_szamlak + 1, kvendeg);
                        }

                        if (penztarvalasz == null) break;
                        // A successful answer's transzam is stored later in
                        // rendeles_szamlak.prior_tranzakcioszam.
                        if (penztarvalasz.siker == 1)
                        {
                            priortranzam = penztarvalasz.transzam;

                            prioremgy = 1;
                        }
                        else
                        {
                            if (penztarvalasz.ujra == 0)
                            {
                                return;
                            }
                        }

                    }
                }






                // Writes go through a fresh connection; the register step above has already
                // finished.
                using (MySqlConnection myConnection = new MySqlConnection(globals.myConnectionString))
                {
                    myConnection.Open();
                    


                    try
                    {

                        // Id of the asztal_rendeles row the receipt is attached to and that is
                        // closed at the end.
                        long rendelesid = -1;

                        // With reszfizetes 1, the header row is copied into a new asztal_rendeles
                        // row with the next id, and the bucket 0 lines and their modifiers are
                        // moved onto it in their own transaction before the payment is written.
                        if (reszfizetes == 1)
                        {
                            using (MySqlTransaction myTrans = myConnection.BeginTransaction())
                            {
                                try
                                {
                                    string oszlopok = "";
                                    string[] oszloptomb;
                                    using (MySqlConnection myConnection2 = new MySqlConnection(globals.myConnectionString))
                                    {
                                        myConnection2.Open();
                                        // Column names of asztal_rendeles in schema etterem,
                                        // comma-joined in table order. They serve both as the
                                        // INSERT column list and as the parameter names, so the
                                        // two always line up.
                                        sql = "select group_concat(column_name order by ordinal_position) from information_schema.columns where table_schema = 'etterem' and table_name = 'asztal_rendeles'";
                                        using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection2))
                                        {
                                            oszlopok = myCommand.ExecuteScalar().ToString();
                                        }
                                        oszloptomb = oszlopok.Split(',');
                                        sql = "SELECT * FROM asztal_rendeles WHERE asztalrendelesid = '" + globals.asztalrendelesid.ToString() + "'";
                                        // Starts from the last-used id and adds one per copied
                                        // row.
                                        rendelesid = globals.forgalommezok.asztal_rendeles;
                                        using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection2))
                                        {
                                            // Builds "INSERT INTO asztal_rendeles (a,b,…) VALUES
                                            // (@a,@b,…)" once; the same text is reused for every
                                            // copied row.
                                            sql = "INSERT INTO asztal_rendeles ( " + oszlopok + ") VALUES (";
                                            for (int ii = 0; ii < oszloptomb.Length; ii++)
                                            {
                                                sql = sql + "@" + oszloptomb[ii];
                                                if (ii < oszloptomb.Length - 1) sql += ",";
                                            }
                                            sql += ")";
                                            // The source row is read on myConnection2 while the
                                            // insert runs on myConnection in the transaction, so
                                            // no reader is open on the connection that executes
                                            // the insert.
                                            using (MySqlDataReader myReader = myCommand.ExecuteReader())
                                            {
                                                while (myReader.Read())
                                                {
                                                    rendelesid++;
                                                    using (MySqlCommand myCommand1 = new MySqlCommand(sql, myConnection, myTrans))
                                                    {
                                                        for (int jj = 0; jj < oszloptomb.Length; jj++)
                                                        {
                                                            // Most columns copy the source row. The new id,
                                                            // reszfizetes 1, gep_id, helyszin_id and
                                                            // rendeles_user_id are replaced, and syncfel and
                                                            // elonyugta_nyomdb are cleared.
                                                            switch (oszloptomb[jj])
                                                            {
                                                                case "asztalrendelesid":
                                                                    myCommand1.Parameters.AddWithValue("@asztalrendelesid", rendelesid);
                                                                    break;
                                                                case "syncfel":
                                                                case "elonyugta_nyomdb":
                                                                    myCommand1.Parameters.AddWithValue("@" + oszloptomb[jj], System.DBNull.Value);
                                                                    break;
                                                                case "reszfizetes":
                                                                    myCommand1.Parameters.AddWithValue("@" + oszloptomb[jj], 1);
                                                                    break;
                                                                case "gep_id":
                                                                    myCommand1.Parameters.AddWithValue("@gep_id", gepid);
                                                                    break;
                                                                case "helyszin_id":
                                                                    myCommand1.Parameters.AddWithValue("@helyszin_id", globals.akthelyszin);
                                                                    break;
                                                                case "rendeles_user_id":
                                                                    myCommand1.Parameters.AddWithValue("@rendeles_user_id", globals.userid);
                                                                    break;
                                                                default:
                                                                    myCommand1.Parameters.AddWithValue("@" + oszloptomb[jj], myReader[oszloptomb[jj]]);
                                                                    break;
                                                            }
                                                        }
                                                        myCommand1.ExecuteNonQuery();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Stores the new last-used id in szinkron inside the same
                                    // transaction, then mirrors it in memory.
                                    sql = "UPDATE szinkron SET asztal_rendeles = '" + rendelesid.ToString() + "'";
                                    using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection, myTrans))
                                    {
                                        myCommand.ExecuteNonQuery();
                                    }
                                    globals.forgalommezok.asztal_rendeles = rendelesid;
                                    for (int ii = 0; ii < fizetgrid.termekek.Count; ii++)
                                    {
                                        // syncfel mapping: 1 and 2 become 2, 3 and 4 become 4, and
                                        // null stays null. Any other value becomes NULL, because
                                        // the CASE has no ELSE.
                                        sql = "UPDATE rendeles SET syncfel = CASE WHEN syncfel = 2 THEN 2 WHEN syncfel is null  THEN  null WHEN syncfel = 1 THEN 2 WHEN syncfel = 3 THEN 4 WHEN syncfel = 4 THEN 4 END,asztal_rendeles_id = '" + rendelesid.ToString() +
                                            "' WHERE storno_id is null  AND rendelesid  = " + fizetgrid.termekek[ii].rendelesid.ToString();
                                        // Turns any empty quoted literal in the statement into SQL
                                        // null.
                                        sql = sql.Replace("''", "null");
                                        using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection, myTrans))
                                        {
                                            myCommand.Parameters.AddWithValue("@fizetettar", fizetgrid.termekek[ii].termekarmod);
                                            myCommand.ExecuteNonQuery();
                                        }
                                        sql = "UPDATE rendeles_modositok SET syncfel = CASE WHEN syncfel = 2 THEN 2 WHEN syncfel is null  THEN  null WHEN syncfel = 1 THEN 2 WHEN syncfel = 3 THEN 4 WHEN syncfel = 4 THEN 4 END, asztal_rendeles_id = '" + rendelesid.ToString() +
                                            "' WHERE rendeles_id = " + fizetgrid.termekek[ii].rendelesid.ToString();
                                        sql = sql.Replace("''", "null");
                                        using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection, myTrans))
                                        {
                                            myCommand.ExecuteNonQuery();
                                        }
                                    }
                                    sql = "UPDATE asztal_rendeles SET syncfel =  CASE WHEN syncfel = 2 THEN 2 WHEN syncfel is null  THEN  null WHEN syncfel = 1 THEN 2 WHEN syncfel = 3 THEN 4 WHEN syncfel = 4 THEN 4 END WHERE asztalrendelesid = '" + globals.asztalrendelesid.ToString() + "'";
                                    using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection, myTrans))
                                    {
                                        myCommand.ExecuteNonQuery();
                                    }
                                    myTrans.Commit();
                                }
                                catch (Exception ex)
                                {
                                    // Rolls back the copy, reports, and rethrows to the outer
                                    // catch, which reports once more; no payment is written.
                                    myTrans.Rollback();
                                    globals.hiba(ex.Message + ex.StackTrace);
                                    throw ex;
                                }
                            }
                        }
                        else
                        {
                            // Normal case: the receipt belongs to the loaded order itself.
                            rendelesid = globals.asztalrendelesid;
                        }


                        // Both afa lists are rebuilt inside each attempt.
                        ObservableCollection<afabonttype> afalist = new ObservableCollection<afabonttype>();
                        ObservableCollection<afabonttype> afalist_gyorsnyugta = new ObservableCollection<afabonttype>();
                        long szamlakid = -1;

                        // The receipt id is taken once, before the retry loop, so every attempt
                        // writes the same szamlakid. It is the same number passed to the register
                        // when no other receipt took an id in between.
                        szamlakid = globals.forgalommezok.rendeles_szamlak + 1;
                        globals.forgalommezok.rendeles_szamlak++;

                        // Up to three attempts. Only lock-wait and deadlock errors lead to another
                        // attempt; any other error ends the loop by rethrowing.
                        int probalkozas = 3;
                        bool sikeres = false;
                        while (probalkozas > 0 && sikeres == false)
                        {

                            // Each attempt has its own transaction, so a rollback undoes
                            // everything the attempt wrote.
                            using (MySqlTransaction myTrans = myConnection.BeginTransaction())
                            {
                                try
                                {
                                    // Cleared per attempt so a retry does not reuse half-built
                                    // state.
                                    afalist.Clear();
                                    afalist_gyorsnyugta.Clear();
                                    vfpklda = "";
                                    {
                                        // A failed register answer is logged as PenztarGepHiba in
                                        // the same transaction. The message is cut to 255
                                        // characters first, and ujra is logged as text.
                                        if (penztarvalasz != null)
                                        {
                                            if (penztarvalasz.siker == 0)
                                            {
                                                fruitlogtype ujlog = new fruitlogtype(gepid);
                                                ujlog.hivatkozas_id = rendelesid;
                                                ujlog.asztal_id = asztal_id;
                                                ujlog.tipus = logtipusok.PenztarGepHiba;
                                                if (penztarvalasz.hiba.Length > 255) penztarvalasz.hiba = penztarvalasz.hiba.Substring(0, 255);
                                                ujlog.field1 = penztarvalasz.hiba;
                                                ujlog.field2 = penztarvalasz.ujra.ToString();
                                                globals.fruigloginsert(ujlog, myTrans);
                                            }
                                        }
                                        // One entry per menu head in bucket 0: the head's price,
                                        // its termekdarabfelütött count, the sum of its
                                        // components' prices and the index of its last component.
                                        // The components' fizetett_ar is split from these below.
                                        List<menufizetkiszamoltype> menufizetkiszamolo = new List<menufizetkiszamoltype>();
                                        for (int ii = 0; ii < fizetgrid.termekek.Count; ii++)
                                        {
                                            if ((fizetgrid.termekek[ii].menu_id == fizetgrid.termekek[ii].rendelesid) && (fizetgrid.termekek[ii].menu_id != null))
                                            {
                                                menufizetkiszamoltype ujmenu = new menufizetkiszamoltype();
                                                ujmenu.fomenudarab = fizetgrid.termekek[ii].termekdarabfelütött;
                                                ujmenu.menuid = fizetgrid.termekek[ii].rendelesid;
                                                ujmenu.fomenuar = fizetgrid.termekek[ii].termekarmod;
                                                for (int jj = 0; jj < fizetgrid.termekek.Count; jj++)
                                                {
                                                    if ((fizetgrid.termekek[jj].menu_id == fizetgrid.termekek[ii].rendelesid) && (jj != ii))
                                                    {
                                                        ujmenu.utolsoelem = jj;
                                                        // A component priced 0 counts as 0.000001, so it
                                                        // still gets a weight and the sum never becomes 0
                                                        // for a menu that has components.
                                                        ujmenu.menuteljesar += fizetgrid.termekek[jj].termekarmod == 0 ? 0.000001 : fizetgrid.termekek[jj].termekarmod;
                                                    }
                                                }
                                                menufizetkiszamolo.Add(ujmenu);
                                            }
                                        }

                                        // KDS mode applies only when kdskibe is "1" and a kds
                                        // template id is set.
                                        if (bealvissza("kdskibe", gepid) == "1" && bealvissza("kds", gepid) != "")
                                        {
                                            sql = "SELECT termek_id FROM printer_sablon WHERE printersablonid = @printersablonid";
                                            string termekids = "";
                                            using (MySqlCommand myCommand1 = new MySqlCommand(sql, myConnection))
                                            {
                                                myCommand1.Parameters.AddWithValue("@printersablonid", bealvissza("kds", gepid));
                                                using (MySqlDataReader myReader1 = myCommand1.ExecuteReader())
                                                {
                                                    if (myReader1.HasRows)
                                                    {
                                                        while (myReader1.Read())
                                                        {
                                                            // If several rows match, the last one read wins;
                                                            // termekids holds a comma-separated product id list.
                                                            termekids = myReader1["termek_id"].ToString();
                                                        }

                                                    }
                                                }
                                            }
                                            string[] kdstomb = termekids.Split(',');
                                            for (int ii = 0; ii < fizetgrid.termekek.Count; ii++)
                                            {

                                                // Lines with a tariff also get termek_ar overwritten
                                                // with teljesar; lines without one keep their stored
                                                // termek_ar.
                                                if (fizetgrid.termekek[ii].tarifa == null)
                                                {
                                                    // Marks the line paid with fizetve 1000 and nyomt 1,
                                                    // sets its paid price and menu count, and maps
                                                    // syncfel. The storno_id is null condition makes a
                                                    // line cancelled in the meantime match no row.
                                                    sql = "UPDATE rendeles SET syncfel =  CASE WHEN syncfel = 2 THEN 2 WHEN syncfel is null  THEN  null WHEN syncfel = 1 THEN 2 WHEN syncfel = 3 THEN 4 WHEN syncfel = 4 THEN 4 END,fizetve = 1000, fizetett_ar = @fizetettar, nyomt = 1, kds_kiadva = @kds_kiadva, menu_db = @menu_db " +
                                                        "WHERE storno_id is null  AND rendelesid  = " + fizetgrid.termekek[ii].rendelesid.ToString();
                                                }
                                                else
                                                {
                                                    sql = "UPDATE rendeles SET syncfel =  CASE WHEN syncfel = 2 THEN 2 WHEN syncfel is null  THEN  null WHEN syncfel = 1 THEN 2 WHEN syncfel = 3 THEN 4 WHEN syncfel = 4 THEN 4 END,fizetve = 1000, termek_ar = @termek_ar, fizetett_ar = @fizetettar, nyomt = 1, kds_kiadva = @kds_kiadva, menu_db = @menu_db " +
                                                        "WHERE storno_id is null  AND rendelesid  = " + fizetgrid.termekek[ii].rendelesid.ToString();
                                                }
                                                sql = sql.Replace("''", "null");


                                                using (MySqlCommand myCommand1 = new MySqlCommand(sql, myConnection, myTrans))
                                                {
                                                    // Timeout in seconds, high enough that long lock
                                                    // waits end in a MySQL error rather than a client
                                                    // timeout.
                                                    myCommand1.CommandTimeout = 99999;
                                                    int kdsben = 0;
                                                    // Exact string match against the list: an entry
                                                    // written as " 12" does not match product 12.
                                                    for (int jj = 0; jj < kdstomb.Length && kdsben == 0; jj++)
                                                    {
                                                        if (kdstomb[jj] == fizetgrid.termekek[ii].termekid.ToString()) kdsben = 1;
                                                    }
                                                    // Products not on the KDS list are marked kds_kiadva
                                                    // 1; listed ones get NULL.
                                                    if (kdsben == 0)
                                                    {
                                                        myCommand1.Parameters.AddWithValue("@kds_kiadva", 1);
                                                    }
                                                    else
                                                    {
                                                        myCommand1.Parameters.AddWithValue("@kds_kiadva", System.DBNull.Value);
                                                    }
                                                    // Menu components receive a share of the head's
                                                    // price instead of their own price.
                                                    if (fizetgrid.termekek[ii].menu_id != fizetgrid.termekek[ii].rendelesid && fizetgrid.termekek[ii].menu_id != null)
                                                    {
                                                        double tetelar = fizetgrid.termekek[ii].termekarmod;
                                                        if (tetelar == 0) tetelar = 0.000001;
                                                        int megvanamenu = 0;
                                                        for (int jj = 0; jj < menufizetkiszamolo.Count; jj++)
                                                        {
                                                            if (menufizetkiszamolo[jj].menuid == fizetgrid.termekek[ii].menu_id)
                                                            {
                                                                megvanamenu = 1;
                                                                myCommand1.Parameters.AddWithValue("@menu_db", menufizetkiszamolo[jj].fomenudarab);
                                                                // The last component takes the head price minus the
                                                                // shares already given, so the shares add up
                                                                // exactly. Head 3000 with components 1000, 500 and 0
                                                                // gives 2000, 1000 and then 3000 - 3000 = 0.
                                                                if (ii == menufizetkiszamolo[jj].utolsoelem)
                                                                {
                                                                    myCommand1.Parameters.AddWithValue("@fizetettar", menufizetkiszamolo[jj].fomenuar - menufizetkiszamolo[jj].menuarelkoltve);
                                                                }
                                                                else
                                                                {
                                                                    // Share = head price × component price / component
                                                                    // sum, rounded to alappenzkerek places with the
                                                                    // to-even rule, and added to the running total of
                                                                    // shares already given.
                                                                    double menuresz = Math.Round(menufizetkiszamolo[jj].fomenuar * tetelar / menufizetkiszamolo[jj].menuteljesar, globals.alappenzkerek);
                                                                    menufizetkiszamolo[jj].menuarelkoltve += menuresz;
                                                                    myCommand1.Parameters.AddWithValue("@fizetettar", menuresz);
                                                                }

                                                            }
                                                        }
                                                        // A component whose head is not in bucket 0 keeps
                                                        // its own price and a null menu_db.
                                                        if (megvanamenu == 0)
                                                        {
                                                            myCommand1.Parameters.AddWithValue("@menu_db", System.DBNull.Value);
                                                            myCommand1.Parameters.AddWithValue("@fizetettar", fizetgrid.termekek[ii].termekarmod);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Plain lines and menu heads store their own
                                                        // termekarmod as fizetett_ar.
                                                        myCommand1.Parameters.AddWithValue("@fizetettar", fizetgrid.termekek[ii].termekarmod);
                                                        myCommand1.Parameters.AddWithValue("@menu_db", System.DBNull.Value);
                                                    }
                                                    if (fizetgrid.termekek[ii].tarifa != null)
                                                    {
                                                        myCommand1.Parameters.AddWithValue("@termek_ar", fizetgrid.termekek[ii].teljesar);
                                                    }
                                                    int lefutott = myCommand1.ExecuteNonQuery();
                                                    // A zero row count is reported with the statement
                                                    // text; the transaction still goes on.
                                                    if (lefutott == 0) globals.hiba("SZAMLAINSERT " + sql);
                                                }


                                            }
                                        }
                                        else
                                        {
                                            // Without KDS every line is written with kds_kiadva 1;
                                            // the price and menu logic is the same as above.
                                            for (int ii = 0; ii < fizetgrid.termekek.Count; ii++)
                                            {

                                                if (fizetgrid.termekek[ii].tarifa == null)
                                                {
                                                    sql = "UPDATE rendeles SET syncfel =  CASE WHEN syncfel = 2 THEN 2 WHEN syncfel is null  THEN  null WHEN syncfel = 1 THEN 2 WHEN syncfel = 3 THEN 4 WHEN syncfel = 4 THEN 4 END,fizetve = 1000, fizetett_ar = @fizetettar, nyomt = 1, kds_kiadva = 1, menu_db = @menu_db " +
                                                        " WHERE storno_id is null  AND rendelesid  = " + fizetgrid.termekek[ii].rendelesid.ToString();
                                                }
                                                else
                                                {
                                                    sql = "UPDATE rendeles SET syncfel =  CASE WHEN syncfel = 2 THEN 2 WHEN syncfel is null  THEN  null WHEN syncfel = 1 THEN 2 WHEN syncfel = 3 THEN 4 WHEN syncfel = 4 THEN 4 END,fizetve = 1000, termek_ar = @termek_ar, fizetett_ar = @fizetettar, nyomt = 1, kds_kiadva = 1, menu_db = @menu_db " +
                                                        " WHERE storno_id is null  AND rendelesid  = " + fizetgrid.termekek[ii].rendelesid.ToString();
                                                }
                                                sql = sql.Replace("''", "null");
                                                using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection, myTrans))
                                                {
                                                    myCommand.CommandTimeout = 99999;
                                                    if (fizetgrid.termekek[ii].menu_id != fizetgrid.termekek[ii].rendelesid && fizetgrid.termekek[ii].menu_id != null)
                                                    {
                                                        double tetelar = fizetgrid.termekek[ii].termekarmod;
                                                        if (tetelar == 0) tetelar = 0.000001;
                                                        int megvanamenu = 0;
                                                        for (int jj = 0; jj < menufizetkiszamolo.Count; jj++)
                                                        {
                                                            if (menufizetkiszamolo[jj].menuid == fizetgrid.termekek[ii].menu_id)
                                                            {
                                                                megvanamenu = 1;
                                                                myCommand.Parameters.AddWithValue("@menu_db", menufizetkiszamolo[jj].fomenudarab);
                                                                if (ii == menufizetkiszamolo[jj].utolsoelem)
                                                                {
                                                                    myCommand.Parameters.AddWithValue("@fizetettar", menufizetkiszamolo[jj].fomenuar - menufizetkiszamolo[jj].menuarelkoltve);
                                                                }
                                                                else
                                                                {
                                                                    double menuresz = Math.Round(menufizetkiszamolo[jj].fomenuar * tetelar / menufizetkiszamolo[jj].menuteljesar, globals.alappenzkerek);
                                                                    menufizetkiszamolo[jj].menuarelkoltve += menuresz;
                                                                    myCommand.Parameters.AddWithValue("@fizetettar", menuresz);
                                                                }

                                                            }
                                                        }
                                                        if (megvanamenu == 0)
                                                        {
                                                            myCommand.Parameters.AddWithValue("@menu_db", System.DBNull.Value);
                                                            myCommand.Parameters.AddWithValue("@fizetettar", fizetgrid.termekek[ii].termekarmod);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        myCommand.Parameters.AddWithValue("@menu_db", System.DBNull.Value);
                                                        myCommand.Parameters.AddWithValue("@fizetettar", fizetgrid.termekek[ii].termekarmod);
                                                    }
                                                    if (fizetgrid.termekek[ii].tarifa != null)
                                                    {
                                                        myCommand.Parameters.AddWithValue("@termek_ar", fizetgrid.termekek[ii].teljesar);
                                                    }
                                                    int lefutott = myCommand.ExecuteNonQuery();
                                                    if (lefutott == 0) globals.hiba("SZAMLAINSERT " + sql);
                                                }
                                            }
                                        }
                                        // Receipt text: one line per item, fields separated by '~'
                                        // in the order menu id, count with "x", "100", unit price,
                                        // name, and lines joined by CR LF. Numbers use the current
                                        // culture's format. A plain line with darab 2 and price
                                        // 450 reads "~2x~100~450~" followed by the name and
                                        // kiszereles.
                                        string nyomtatkep = "";
                                        double kedv = 0;
                                        double fszerviz = szervizosszeg;
                                        for (int ii = 0; ii < fizetgrid.termekek.Count; ii++)
                                        {
                                            if ((fizetgrid.termekek[ii].menu_id == fizetgrid.termekek[ii].rendelesid) || (fizetgrid.termekek[ii].menu_id == null))
                                            {
                                                // Discount total over plain lines and menu heads:
                                                // rounded full total minus rounded actual total, the
                                                // same figure asztalfeltoltes adds to
                                                // vendegkedvezmeny.
                                                kedv += Math.Round(fizetgrid.termekek[ii].teljesarmod * fizetgrid.termekek[ii].termekdarab, globals.alappenzkerek, MidpointRounding.AwayFromZero) - Math.Round(fizetgrid.termekek[ii].termekarmod * fizetgrid.termekek[ii].termekdarab, globals.alappenzkerek, MidpointRounding.AwayFromZero);
                                            }
                                            string menuid = "";
                                            if (fizetgrid.termekek[ii].menu_id != null) menuid = fizetgrid.termekek[ii].menu_id.ToString();

                                            // Zero-priced items are printed only when
                                            // nullaforintos is "1"; their modifiers are then
                                            // skipped too.
                                            if (bealvissza("nullaforintos", gepid) == "1" || fizetgrid.termekek[ii].teljesarmod != 0)
                                            {
                                                nyomtatkep += menuid + "~" + fizetgrid.termekek[ii].termekdarab.ToString() + "x~" + "100" + "~" + fizetgrid.termekek[ii].teljesarmod.ToString() + "~" + globals.ekezetconvert_vissza(fizetgrid.termekek[ii].termeknev) + " " + globals.ekezetconvert_vissza(fizetgrid.termekek[ii].kiszerelesnev) + "\r\n";
                                                for (int jj = 0; jj < fizetgrid.termekek[ii].modositok.Count; jj++)
                                                {
                                                    // Modifier type 1 prints darab × mennyiseg with the
                                                    // line's kiszereles and the price of that amount.
                                                    // Modifiers of other types are printed only when
                                                    // they carry a price, with count modifier darab ×
                                                    // line darab.
                                                    if (fizetgrid.termekek[ii].modositok[jj].modosito_tipus == 1)
                                                    {
                                                        double mennyiseg = fizetgrid.termekek[ii].modositok[jj].modosito_darab * fizetgrid.termekek[ii].modositok[jj].modosito_mennyiseg;
                                                        if (mennyiseg > 0)
                                                        {
                                                            nyomtatkep += "~" + (mennyiseg.ToString()) + "x~" + "100" + "~" + "~" + "   " + (mennyiseg).ToString() + " " + fizetgrid.termekek[ii].kiszerelesnev + " " + fizetgrid.termekek[ii].modositok[jj].modosito_nev +
                                                                    " (" + Math.Round(mennyiseg * fizetgrid.termekek[ii].teljesarmod, globals.alappenzkerek).ToString() + ")" + "\r\n";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (fizetgrid.termekek[ii].modositok[jj].modosito_teljesar != 0)
                                                        {
                                                            nyomtatkep += "~" + ((fizetgrid.termekek[ii].modositok[jj].modosito_darab * fizetgrid.termekek[ii].termekdarab)).ToString() + "x~" + "100" + "~" + "~" + "   " + globals.ekezetconvert_vissza(fizetgrid.termekek[ii].modositok[jj].modosito_nev) +
                                                                    " (" + fizetgrid.termekek[ii].modositok[jj].modosito_teljesar.ToString() + ")" + "\r\n";
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                        // The discount line is printed as a negative amount,
                                        // followed by the order's discount name in brackets when
                                        // one is found.
                                        kedv = Math.Round(kedv, globals.alappenzkerek, MidpointRounding.AwayFromZero);
                                        if (kedv > 0)
                                        {
                                            string kedvez_nev = "";
                                            try
                                            {
                                                // Reads the name of the order-level discount; if
                                                // several rows come back, the last one wins. A
                                                // failed read is reported and the line is printed
                                                // without a name.
                                                sql = "SELECT kedvezmeny_nev FROM asztal_rendeles JOIN kedvezmeny ON kedvezmeny_id = kedvezmenyid WHERE kedvezmeny_id IS NOT null AND asztalrendelesid = '" + globals.asztalrendelesid.ToString() + "'";
                                                using (MySqlCommand myCommand1 = new MySqlCommand(sql, myConnection))
                                                {
                                                    myCommand1.CommandTimeout = 99999;
                                                    using (MySqlDataReader myReader1 = myCommand1.ExecuteReader())
                                                    {
                                                        while (myReader1.Read())
                                                        {
                                                            kedvez_nev = globals.ekezetconvert_vissza(myReader1["kedvezmeny_nev"].ToString());
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                globals.hiba(ex.Message + ex.StackTrace);
                                            }
                                            nyomtatkep += "~" + "" + "~" + "100" + "~" + ((-1) * kedv).ToString() + "~" + globals.ekezetconvert_vissza(globals.szava("Kedvezmény")) + (kedvez_nev != "" ? " (" + kedvez_nev + ")" : "") + "\r\n";
                                        }
                                        // Service line only when it is positive and
                                        // szervizdijszamlatetel is "1": the szernev label followed
                                        // by the percentage.
                                        if (fszerviz > 0 && bealvissza("szervizdijszamlatetel", gepid) == "1")
                                        {
                                            nyomtatkep += "~" + "" + "~" + "100" + "~" + fszerviz.ToString() + "~" + globals.ekezetconvert_vissza(bealvissza("szernev", gepid)) + " " + globals.aktszerviz.ToString() + "%" + "\r\n";
                                        }
                                        // Strips the final LF and then the final CR, so the stored
                                        // text does not end with a line break.
                                        if (nyomtatkep.Length > 2)
                                        {
                                            if (nyomtatkep[nyomtatkep.Length - 1] == '\n') nyomtatkep = nyomtatkep.Substring(0, nyomtatkep.Length - 1);
                                            if (nyomtatkep[nyomtatkep.Length - 1] == '\r') nyomtatkep = nyomtatkep.Substring(0, nyomtatkep.Length - 1);
                                        }
                                        string afabontas = "";
                                        // Afa breakdowns for the listed rendelesid values plus the
                                        // service. get_afalist_regi also fills afabontas for the
                                        // receipt row, and the bontott list supplies the
                                        // rendeles_szamlak_afa rows.
                                        afalist = globals.get_afalist_regi(myConnection, rendeles_szamlak_id, fszerviz, 0, ref afabontas, globals.alappenzkerek, globals.alappenznem,
                                          bealvissza("szernev", gepid), bealvissza("afaosszevonas", gepid), bealvissza("szervizafa", gepid), bealvissza("futardijmegnevezes", gepid));
                                        afalist_gyorsnyugta = globals.get_afalist_bontott(myConnection, rendeles_szamlak_id, fszerviz, 0, globals.alappenzkerek, globals.alappenznem,
                                          bealvissza("szernev", gepid), bealvissza("afaosszevonas", gepid), bealvissza("szervizafa", gepid), bealvissza("futardijmegnevezes", gepid));

                                        // Summary block of "amount+currency|label" lines: total
                                        // (vegossz minus rounding), a rounding line when kerekites
                                        // is non-zero, and the amount payable.
                                        string vegoss = globals.ekezetconvert_vissza(globals.szamformaz(Math.Round(vegossz - kerekites, globals.alappenzkerek, MidpointRounding.AwayFromZero)) + globals.alappenznem)
                                            + "|" + globals.ekezetconvert_vissza(globals.szava("Összesen:"));
                                        if (kerekites != 0)
                                        {
                                            vegoss += "\r\n" + globals.ekezetconvert_vissza(globals.szamformaz(Math.Round(kerekites, globals.alappenzkerek, MidpointRounding.AwayFromZero)) + globals.alappenznem)
                                                + "|" + globals.ekezetconvert_vissza(globals.szava("Kerekítés:"));
                                        }
                                        vegoss += "\r\n" + globals.ekezetconvert_vissza(globals.szamformaz(Math.Round(vegossz, globals.alappenzkerek, MidpointRounding.AwayFromZero)) + globals.alappenznem)
                                            + "|" + globals.ekezetconvert_vissza(globals.szava("Fizetendő:"));

                                        // Adds the payable amount in euro, vegossz / euroar
                                        // rounded to 2 decimals, when a rate is set and gyorsgomb
                                        // lists "3".
                                        if (globals.euroar != null)
                                        {
                                            if (bealvissza("gyorsgomb", gepid).Split(',').Contains("3"))
                                            {
                                                vegoss += "\r\n" + "(" + globals.ekezetconvert_vissza(globals.szamformaz(Math.Round(vegossz / (double)globals.euroar, 2, MidpointRounding.AwayFromZero)) + " Eu" + ")" + "|");
                                            }
                                        }

                                        // Payment section, only when szamla_penznem is "1": one
                                        // line per payment entry with long name, amount and short
                                        // name. An entry whose id has no fizetoeszkoz row is
                                        // silently left out.
                                        if (bealvissza("szamla_penznem", gepid) == "1")
                                        {
                                            if (fizetoeszkozok.Count > 0)
                                            {

                                                vfpklda = globals.szava("Fizetve:") + "\n";
                                                for (int ii = 0; ii < fizetoeszkozok.Count; ii++)
                                                {
                                                    sql = "SELECT hosszunev, rovidnev FROM fizetoeszkoz WHERE fizetoeszkozid = '" + fizetoeszkozok[ii].penznem + "'";
                                                    using (MySqlCommand myCommand1 = new MySqlCommand(sql, myConnection))
                                                    {
                                                        myCommand1.CommandTimeout = 99999;
                                                        using (MySqlDataReader myReader1 = myCommand1.ExecuteReader())
                                                        {
                                                            if (myReader1.HasRows)
                                                            {
                                                                myReader1.Read();
                                                                vfpklda += "   " + globals.ekezetconvert(myReader1["hosszunev"].ToString()) + ": " + globals.szamformaz(fizetoeszkozok[ii].osszeg) + " " + globals.ekezetconvert(myReader1["rovidnev"].ToString()) + "\n";
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // Tip section when szamla_bor is "1". The heading depends
                                        // on elvitel, which is 0 here.
                                        if (bealvissza("szamla_bor", gepid) == "1")
                                        {
                                            if (borravalo.Count > 0)
                                            {

                                                if (elvitel == 0) vfpklda += globals.szava("Borravaló:") + "\n"; else vfpklda += globals.szava("Visszajáró:") + "\n";
                                                for (int ii = 0; ii < borravalo.Count; ii++)
                                                {
                                                    // Entries with penznem 3 are shown converted to the
                                                    // currency with fizetoeszkozid 0: osszeg × arfolyam
                                                    // rounded to whole units with the to-even rule.
                                                    if (borravalo[ii].penznem == 3)
                                                    {
                                                        sql = "SELECT hosszunev, rovidnev FROM fizetoeszkoz WHERE fizetoeszkozid = '0'";
                                                        using (MySqlCommand myCommand1 = new MySqlCommand(sql, myConnection))
                                                        {
                                                            myCommand1.CommandTimeout = 99999;
                                                            using (MySqlDataReader myReader1 = myCommand1.ExecuteReader())
                                                            {
                                                                if (myReader1.HasRows)
                                                                {
                                                                    myReader1.Read();
                                                                    vfpklda += "   " + globals.ekezetconvert(myReader1["hosszunev"].ToString()) + ": " +
                                                                        globals.szamformaz(Math.Round(borravalo[ii].osszeg * borravalo[ii].arfolyam, 0, MidpointRounding.ToEven)) + " " + globals.ekezetconvert(myReader1["rovidnev"].ToString()) + "\n";
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        sql = "SELECT hosszunev, rovidnev FROM fizetoeszkoz WHERE fizetoeszkozid = '" + borravalo[ii].penznem + "'";
                                                        using (MySqlCommand myCommand1 = new MySqlCommand(sql, myConnection))
                                                        {
                                                            myCommand1.CommandTimeout = 99999;
                                                            using (MySqlDataReader myReader1 = myCommand1.ExecuteReader())
                                                            {
                                                                if (myReader1.HasRows)
                                                                {
                                                                    myReader1.Read();
                                                                    vfpklda += "   " + globals.ekezetconvert(myReader1["hosszunev"].ToString()) + ": " + globals.szamformaz(borravalo[ii].osszeg) + " " + globals.ekezetconvert(myReader1["rovidnev"].ToString()) + "\n";
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                        // Receipt row keyed by szamlakid, holding the text, afa
                                        // breakdown, totals and transaction numbers.
                                        sql = "INSERT INTO rendeles_szamlak (szamlakid, sz_asztal_rendeles_id, nyomtatkep, afabontas, helyszin_id, gep_id, user_id, munkanap_id," +
                                            "datum, szamla_vegosszeg, fp_tranzakcioszam, okeoke_tranzakcioszam, hp_tranzakcioszam, prior_tranzakcioszam,  vegossz, fizetoeszkozok, roomguest, roomnumber,  szamla_kerekites, nktakrsz, jegyszamla, otp_tranzakcioszam) " +
                                            "VALUES (@szamlakid, @sz_asztal_rendeles_id, @nyomtatkep, @afabontas, @helyszin_id, @gep_id, @user_id, @munkanap_id," +
                                            "@datum, @szamla_vegosszeg, @fp_tranzakcioszam, @okeoke_tranzakcioszam,  @hp_tranzakcioszam, @prior_tranzakcioszam, @vegossz, @fizetoeszkozok, @roomguest, @roomnumber,  @szamla_kerekites, @nktakrsz, @jegyszamla, @otp_tranzakcioszam) ";
                                        using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection, myTrans))
                                        {
                                            myCommand.CommandTimeout = 99999;
                                            myCommand.Parameters.AddWithValue("@roomguest", System.DBNull.Value);
                                            myCommand.Parameters.AddWithValue("@roomnumber", System.DBNull.Value);
                                            myCommand.Parameters.AddWithValue("@szamlakid", szamlakid);
                                            myCommand.Parameters.AddWithValue("@sz_asztal_rendeles_id", rendelesid);
                                            myCommand.Parameters.AddWithValue("@nyomtatkep", nyomtatkep);
                                            myCommand.Parameters.AddWithValue("@afabontas", afabontas);
                                            myCommand.Parameters.AddWithValue("@helyszin_id", globals.akthelyszin);
                                            myCommand.Parameters.AddWithValue("@gep_id", gepid);
                                            myCommand.Parameters.AddWithValue("@user_id", globals.userid);
                                            myCommand.Parameters.AddWithValue("@munkanap_id", mid);
                                            myCommand.Parameters.AddWithValue("@jegyszamla", 0);
                                            myCommand.Parameters.AddWithValue("@datum", globals.curtime());
                                            myCommand.Parameters.AddWithValue("@szamla_vegosszeg", Math.Round(vegossz, globals.alappenzkerek));
                                            // Empty transaction strings are stored as NULL rather
                                            // than as empty text.
                                            if (fpklda == "") myCommand.Parameters.AddWithValue("@fp_tranzakcioszam", System.DBNull.Value); else myCommand.Parameters.AddWithValue("@fp_tranzakcioszam", fpklda);
                                            if (hpklda == "") myCommand.Parameters.AddWithValue("@hp_tranzakcioszam", System.DBNull.Value); else myCommand.Parameters.AddWithValue("@hp_tranzakcioszam", hpklda);
                                            if (otpklda == "") myCommand.Parameters.AddWithValue("@okeoke_tranzakcioszam", System.DBNull.Value); else myCommand.Parameters.AddWithValue("@okeoke_tranzakcioszam", otpklda);
                                            myCommand.Parameters.AddWithValue("@szamla_kerekites", kerekites);
                                            if (priortranzam == "") myCommand.Parameters.AddWithValue("@prior_tranzakcioszam", System.DBNull.Value); else myCommand.Parameters.AddWithValue("@prior_tranzakcioszam", priortranzam);
                                            myCommand.Parameters.AddWithValue("@vegossz", vegoss);
                                            if (vfpklda == "") myCommand.Parameters.AddWithValue("@fizetoeszkozok", System.DBNull.Value); else myCommand.Parameters.AddWithValue("@fizetoeszkozok", globals.ekezetconvert_vissza(vfpklda));
                                            myCommand.Parameters.AddWithValue("@nktakrsz", System.DBNull.Value);
                                            if (vivoklda == "") myCommand.Parameters.AddWithValue("@otp_tranzakcioszam", System.DBNull.Value); else myCommand.Parameters.AddWithValue("@otp_tranzakcioszam", vivoklda);

                                            int lefutott = myCommand.ExecuteNonQuery();
                                            if (lefutott == 0) globals.hiba("SZAMLAINSERT " + sql);

                                        }
                                        // Math.Max keeps the stored counter from moving backwards;
                                        // after the increment above it equals szamlakid.
                                        sql = "UPDATE szinkron SET rendeles_szamlak = '" + Math.Max(globals.forgalommezok.rendeles_szamlak, szamlakid).ToString() + "'";
                                        using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection, myTrans))
                                        {
                                            myCommand.CommandTimeout = 99999;
                                            myCommand.ExecuteNonQuery();
                                        }

                                        sql = "INSERT INTO rendeles_szamlak_afa (szamlakafaid, szamla_afaszamlakid, szamla_afaasztalrendelesid, szamla_afaid, szamla_afa_tipus, szamla_afa_osszeg, szamla_afa_ertek) " +
                                            "VALUES (@szamlakafaid, @szamla_afaszamlakid, @szamla_afaasztalrendelesid, @szamla_afaid, @szamla_afa_tipus, @szamla_afa_osszeg, @szamla_afa_ertek)";
                                        // The afa counter is advanced in memory by the whole list
                                        // before the inserts. A rolled-back attempt does not undo
                                        // that step, so a retry takes fresh ids.
                                        long szamlakafaid = globals.forgalommezok.rendeles_szamlak_afa;
                                        globals.forgalommezok.rendeles_szamlak_afa += afalist_gyorsnyugta.Count;
                                        for (int ii = 0; ii < afalist_gyorsnyugta.Count; ii++)
                                        {
                                            szamlakafaid++;
                                            using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection, myTrans))
                                            {
                                                myCommand.CommandTimeout = 99999;
                                                myCommand.Parameters.AddWithValue("@szamlakafaid", szamlakafaid);
                                                myCommand.Parameters.AddWithValue("@szamla_afaszamlakid", szamlakid);
                                                myCommand.Parameters.AddWithValue("@szamla_afaasztalrendelesid", rendelesid);
                                                // A service entry (non-zero szervizdije) is stored
                                                // with a null afaid and szervizdije as its type;
                                                // goods entries store their afaid with type 0.
                                                if (afalist_gyorsnyugta[ii].szervizdije != 0)
                                                {
                                                    myCommand.Parameters.AddWithValue("@szamla_afaid", System.DBNull.Value);
                                                    myCommand.Parameters.AddWithValue("@szamla_afa_tipus", afalist_gyorsnyugta[ii].szervizdije);
                                                }
                                                else
                                                {
                                                    myCommand.Parameters.AddWithValue("@szamla_afaid", afalist_gyorsnyugta[ii].afaid);
                                                    myCommand.Parameters.AddWithValue("@szamla_afa_tipus", 0);
                                                }
                                                myCommand.Parameters.AddWithValue("@szamla_afa_osszeg", afalist_gyorsnyugta[ii].brutto);
                                                myCommand.Parameters.AddWithValue("@szamla_afa_ertek", afalist_gyorsnyugta[ii].afa_ertek);
                                                int lefutott = myCommand.ExecuteNonQuery();
                                                if (lefutott == 0) globals.hiba("SZAMLAINSERT " + sql);
                                            }
                                        }
                                        sql = "UPDATE szinkron SET rendeles_szamlak_afa = '" + Math.Max(globals.forgalommezok.rendeles_szamlak_afa, szamlakafaid).ToString() + "'";
                                        using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection, myTrans))
                                        {
                                            myCommand.CommandTimeout = 99999;
                                            myCommand.ExecuteNonQuery();
                                        }
                                        // Payment log; its failure is reported and the code
                                        // carries on toward the commit.
                                        try
                                        {
                                            fruitlogtype ujlog = new fruitlogtype(gepid);
                                            ujlog.hivatkozas_id = rendelesid;
                                            ujlog.asztal_id = asztal_id;
                                            if (reszfizetes == 1) ujlog.tipus = logtipusok.reszfizetes;
                                            else ujlog.tipus = logtipusok.fizetes;
                                            ujlog.field1 = vegossz.ToString();
                                            ujlog.field2 = szamlakid.ToString();
                                            globals.fruigloginsert(ujlog, myTrans);
                                        }
                                        catch (Exception ex)
                                        {
                                            globals.hiba(ex.Message + sql + ex.StackTrace);
                                        }
                                        // Link row between the order and the receipt. Its id also
                                        // comes from an in-memory counter advanced before the
                                        // insert.
                                        long asztrendszamlakid = globals.forgalommezok.asztal_rendeles_szamlak + 1;
                                        globals.forgalommezok.asztal_rendeles_szamlak++;


                                        sql = "INSERT INTO asztal_rendeles_szamlak (asztrend_szamlak, x_asztal_rendeles_id, x_rendeles_szamlak_id) " +
                                            "VALUES  (@asztrend_szamlak, @x_asztal_rendeles_id, @x_rendeles_szamlak_id)";
                                        using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection, myTrans))
                                        {
                                            myCommand.CommandTimeout = 99999;
                                            myCommand.Parameters.AddWithValue("@asztrend_szamlak", asztrendszamlakid);
                                            myCommand.Parameters.AddWithValue("@x_asztal_rendeles_id", rendelesid);
                                            myCommand.Parameters.AddWithValue("@x_rendeles_szamlak_id", szamlakid);
                                            int lefutott = myCommand.ExecuteNonQuery();
                                            if (lefutott == 0) globals.hiba("SZAMLAINSERT " + sql);
                                        }
                                        sql = "UPDATE szinkron SET asztal_rendeles_szamlak = '" + Math.Max(globals.forgalommezok.asztal_rendeles_szamlak, asztrendszamlakid).ToString() + "'";
                                        using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection, myTrans))
                                        {
                                            myCommand.CommandTimeout = 99999;
                                            myCommand.ExecuteNonQuery();
                                        }
                                        // Payment rows are written only for viptipus other than 1,
                                        // one per remaining entry. The szinkron counter is updated
                                        // even when the list is empty, and then keeps its old
                                        // value.
                                        if (viptipus != 1)
                                        {
                                            long rktid = globals.forgalommezok.rendeles_kifizetes;
                                            for (int ii2 = 0; ii2 < fizetoeszkozok.Count; ii2++)
                                            {
                                                rktid++;
                                                sql = "INSERT INTO rendeles_kifizetes (rendkifid, rendkifiz_osszeg, penznem, asztal_rendeles_id, gep_id, rendeles_kifizetes_datum, user_id, szamlak_id, rk_transzam) " +
                                                    "VALUES (@rendkifid, @rendkifiz_osszeg, @penznem, @asztal_rendeles_id, @gep_id, @rendeles_kifizetes_datum,  @user_id, @szamlak_id, @rk_transzam)";
                                                using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection, myTrans))
                                                {
                                                    myCommand.CommandTimeout = 99999;
                                                    myCommand.Parameters.AddWithValue("@penznem", fizetoeszkozok[ii2].penznem);
                                                    myCommand.Parameters.AddWithValue("@rk_transzam", System.DBNull.Value);
                                                    myCommand.Parameters.AddWithValue("@rendkifid", rktid);
                                                    myCommand.Parameters.AddWithValue("@rendkifiz_osszeg", fizetoeszkozok[ii2].osszeg);
                                                    myCommand.Parameters.AddWithValue("@asztal_rendeles_id", rendelesid);
                                                    myCommand.Parameters.AddWithValue("@gep_id", gepid);
                                                    myCommand.Parameters.AddWithValue("@rendeles_kifizetes_datum", globals.curtime());

                                                    myCommand.Parameters.AddWithValue("@user_id", globals.userid);


                                                    myCommand.Parameters.AddWithValue("@szamlak_id", szamlakid);
                                                    int lefutott = myCommand.ExecuteNonQuery();
                                                    if (lefutott == 0) globals.hiba("SZAMLAINSERT " + sql);
                                                }
                                            }
                                            sql = "UPDATE szinkron SET rendeles_kifizetes = '" + rktid.ToString() + "'";
                                            using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection, myTrans))
                                            {
                                                myCommand.CommandTimeout = 99999;
                                                myCommand.ExecuteNonQuery();
                                            }
                                            globals.forgalommezok.rendeles_kifizetes = rktid;
                                        }

                                        // Tip rows, only while elvitel is 0 and tips exist, each
                                        // tied to the order and receipt.
                                        if (elvitel == 0 && borravalo.Count > 0)
                                        {
                                            long boraid = globals.forgalommezok.borravalo;
                                            for (int ii2 = 0; ii2 < borravalo.Count; ii2++)
                                            {
                                                boraid++;
                                                sql = "INSERT INTO borravalo (borravaloid, borravalo_osszeg, penznem, asztal_rendeles_id, gep_id, " +
                                                    " user_id, szamlak_id) " +
                                                    "VALUES (@borravaloid, @borravalo_osszeg, @penznem, @asztal_rendeles_id, @gep_id, " +
                                                    "  @user_id, @szamlak_id)";
                                                using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection, myTrans))
                                                {
                                                    myCommand.CommandTimeout = 99999;
                                                    myCommand.Parameters.AddWithValue("@borravaloid", boraid);
                                                    myCommand.Parameters.AddWithValue("@borravalo_osszeg", borravalo[ii2].osszeg);
                                                    myCommand.Parameters.AddWithValue("@penznem", borravalo[ii2].penznem);
                                                    myCommand.Parameters.AddWithValue("@asztal_rendeles_id", rendelesid);
                                                    myCommand.Parameters.AddWithValue("@gep_id", gepid);
                                                    myCommand.Parameters.AddWithValue("@user_id", globals.userid);

                                                    myCommand.Parameters.AddWithValue("@szamlak_id", szamlakid);

                                                    myCommand.ExecuteNonQuery();
                                                }
                                            }
                                            sql = "UPDATE szinkron SET borravalo = '" + boraid.ToString() + "'";
                                            using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection, myTrans))
                                            {
                                                myCommand.CommandTimeout = 99999;
                                                myCommand.ExecuteNonQuery();
                                            }
                                            globals.forgalommezok.borravalo = boraid;
                                        }

                                        // Closes the order with status 2, end time, closing amount
                                        // and workday. Status 2 is the value asztalfeltoltes stops
                                        // at while alapszuro is 1, so reloading this order
                                        // afterwards gives an empty grid.
                                        sql = "UPDATE asztal_rendeles SET hazhoz_szamlacim=@hazhoz_szamlacim,  munkanap_id = @munkanap_id, zaras_osszeg = @zaras_osszeg, status = 2, vegeido = @vegeido, syncfel =  CASE WHEN syncfel = 2 THEN 2 WHEN syncfel is null  THEN  null WHEN syncfel = 1 THEN 2 WHEN syncfel = 3 THEN 4 WHEN syncfel = 4 THEN 4 END WHERE asztalrendelesid = '" + rendelesid.ToString() + "'";
                                        using (MySqlCommand myCommand = new MySqlCommand(sql, myConnection, myTrans))
                                        {
                                            myCommand.CommandTimeout = 99999;
                                            if (futardijmegnevezes == "") myCommand.Parameters.AddWithValue("@hazhoz_szamlacim", System.DBNull.Value);
                                            else myCommand.Parameters.AddWithValue("@hazhoz_szamlacim", futardijmegnevezes);
                                            myCommand.Parameters.AddWithValue("@vegeido", globals.curtime());
                                            myCommand.Parameters.AddWithValue("@zaras_osszeg", vegossz);
                                            myCommand.Parameters.AddWithValue("@munkanap_id", mid);

                                            myCommand.ExecuteNonQuery();
                                        }
                                        // Closing log with the receipt id, written only for a full
                                        // payment.
                                        if (reszfizetes == 0)
                                        {
                                            try
                                            {
                                                fruitlogtype ujlog = new fruitlogtype(gepid);
                                                ujlog.hivatkozas_id = rendelesid;
                                                ujlog.asztal_id = asztal_id;
                                                ujlog.tipus = logtipusok.zaras;
                                                ujlog.field1 = szamlakid.ToString();
                                                ujlog.field2 = "fizetes";
                                                globals.fruigloginsert(ujlog, myTrans);
                                            }
                                            catch (Exception ex)
                                            {
                                                globals.hiba(ex.Message + sql + ex.StackTrace);
                                            }
                                        }
                                        // The receipt, afa, link, payment, tip and closing rows
                                        // become visible together here; any error before this
                                        // point rolls all of them back.
                                        myTrans.Commit();
                                        sikeres = true;
                                    }
                                }
                                catch (MySqlException ex)
                                {
                                    // MySQL errors 1205 (lock wait timeout) and 1213 (deadlock)
                                    // wait one second and try again. The third such failure and
                                    // every other error are rethrown to the outer catch.
                                    myTrans.Rollback();
                                    globals.hiba(ex.Message + ex.StackTrace + sql);
                                    if (ex.Number == 1205 || ex.Number == 1213)
                                    {
                                        globals.hiba("RETRY");
                                        Thread.Sleep(1000);
                                        probalkozas--;
                                        if (probalkozas == 0)
                                        {
                                            throw ex;
                                        }
                                    }
                                    else
                                    {
                                        throw ex;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    // The rollback itself may throw, for example on a broken
                                    // connection. That is swallowed so the original error is the
                                    // one reported and rethrown.
                                    try
                                    {
                                        myTrans.Rollback();
                                    }
                                    catch (Exception)
                                    {

                                    }

                                    globals.hiba(ex.Message + ex.StackTrace + sql);
                                    throw ex;
                                }
                            }
                        }

                        {
                            double borravalototal = 0;
                            for (int ii2 = 0; ii2 < borravalo.Count; ii2++)
                            {
                                borravalototal += borravalo[ii2].osszeg * borravalo[ii2].arfolyam;
                            }
                            try
                            {
                                if (bealvissza("vonalkodpenztarport", gepid) != "" && viptipus != 1 && bealvissza("penztartipus", gepid) != "3" && bealvissza("penztartipus", gepid) != "6" && bealvissza("penztartipus", gepid) != "11" &&
                                    bealvissza("penztartipus", gepid) != "8" && bealvissza("penztartipus", gepid) != "9" && bealvissza("penztartipus", gepid) != "10")
                                {

                                    if (bealvissza("penztartipus", gepid) == "4" || bealvissza("penztartipus", gepid) == "5" || bealvissza("penztartipus", gepid) == "7" || bealvissza("penztartipus", gepid) == "12")
                                    {
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                globals.hiba(ex.Message + ex.StackTrace);
                            }
                        }
                        

                    }
                    catch (Exception ex)
                    {
                        // Reports any write failure together with the last SQL text that was
                        // built; fizetes returns normally afterwards.
                        globals.hiba(ex.Message + sql + ex.StackTrace);
                    }

                }
            }
            catch (Exception ex)
            {
                // Catches what happens before the write connection opens, such as a null
                // termekgrid[0] when no load has run.
                this.hiba(ex.Message + ex.StackTrace);
            }
            finally
            {

            }
        }
    }
}
