/*
 * Holds three plain data types: a record of twenty-one long counters, a log entry that fills most
 * of its fields from the shared static state in globals when it is built, and a static set of
 * fixed text values. None of them calls the others. A log entry's constructor only reads globals,
 * so those values must already be set by the time an entry is created.
 */
using System;

namespace tableload
{
    /// <summary>
    /// Every counter is a long that starts at 0, because the empty constructor sets none of them.
    /// </summary>
    public class forgalommezoktype
    {
        public long asztal_rendeles { get; set; }
        public long rendeles { get; set; }
        public long asztal_rendeles_szamlak { get; set; }
        public long rendeles_kifizetes { get; set; }
        public long borravalo { get; set; }
        public long asztal_rendeles_kupon { get; set; }
        public long rendeles_szamlak { get; set; }
        public long storno { get; set; }
        public long rendeles_blokk { get; set; }
        public long tulajdonsag_vendeg { get; set; }
        public long asztal_rendeles_nevek { get; set; }
        public long asztal_rendeles_korok { get; set; }
        public long errorlog { get; set; }
        public long vip_tranzakcio { get; set; }
        public long fruitlog { get; set; }
        public long hazhoz_futartranzakcio { get; set; }
        public long rendeles_szamlak_afa { get; set; }
        public long hazhoz_netpincer { get; set; }
        public long hazhoz_wolt { get; set; }
        public long rendeles_modositok { get; set; }
        public long hazhoz_honlap { get; set; }
        public forgalommezoktype() { }
    }

    public class fruitlogtype
    {
        /// <summary>
        /// Copies globals.asztalrendelesid, userid, akthelyszin and aktmunkanap, plus the result of
        /// globals.curtim(), at the moment of construction. These are value copies, so later
        /// changes to globals do not alter an entry that already exists.
        /// </summary>
        public fruitlogtype(long gepid)
        {
            asztal_rendeles_id = globals.asztalrendelesid;
            user_id = globals.userid;
            helyszin_id = globals.akthelyszin;
            munkanap_id = globals.aktmunkanap;
            gep_id = gepid;
            datum = globals.curtim();
            // The three free fields start as empty strings rather than null. tipus, asztal_id and
            // hivatkozas_id are left null for the caller to fill.
            field1 = "";
            field2 = "";
            field3 = "";
        }

        public long user_id { get; set; }
        public long helyszin_id { get; set; }
        public long gep_id { get; set; }
        public long munkanap_id { get; set; }
        public long asztal_rendeles_id { get; set; }
        /// <summary>
        /// Nullable, unlike the other ids, so an entry can carry no value here; the constructor
        /// never sets it.
        /// </summary>
        public long? asztal_id { get; set; }
        public long? hivatkozas_id { get; set; }
        public DateTime datum { get; set; }
        public string tipus { get; set; }
        public string field1 { get; set; }
        public string field2 { get; set; }
        public string field3 { get; set; }
    }

    /// <summary>
    /// Each of the 19 read-only properties returns a string identical to its own name, e.g.
    /// logtipusok.Check10 yields "Check10". The getter runs on every read but always returns the
    /// same literal.
    /// </summary>
    public static class logtipusok
    {
        public static string nyitas { get { return "nyitas"; } }
        public static string szerviz { get { return "szerviz"; } }
        public static string termekfelutes { get { return "termekfelutes"; } }
        public static string kedvezmeny { get { return "kedvezmeny"; } }
        public static string tetelkedvezmeny { get { return "tetelkedvezmeny"; } }
        public static string torles { get { return "torles"; } }
        public static string storno { get { return "storno"; } }
        public static string torlesall { get { return "torlesall"; } }
        public static string elonyugta { get { return "elonyugta"; } }
        public static string fizetes { get { return "fizetes"; } }
        public static string reszfizetes { get { return "reszfizetes"; } }
        public static string zaras { get { return "zaras"; } }
        public static string athelyezes { get { return "athelyezes"; } }
        public static string elvitel { get { return "elvitel"; } }
        public static string VIP { get { return "VIP"; } }
        public static string PenztarGepHiba { get { return "PenztarGepHiba"; } }
        public static string Checkin { get { return "Checkin"; } }
        public static string Checkout { get { return "Checkout"; } }
        public static string Check10 { get { return "Check10"; } }
    }

}
