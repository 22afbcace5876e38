/*
 * Runs one stored order end to end against a MySQL database and exits with 0 on success, 2 on
 * wrong usage and 1 when no receipt is found. It first copies the sync counters from the szinkron
 * table into forgalommezoktype by reflection. It then builds an asztalfeltolt loader and attaches
 * its error, settings and register-sale handlers before any load or payment call. The program
 * loads the order, prints each non-empty slot with its VAT rows, pays with one method, and reads
 * back the newest receipt stored for the order.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;

namespace tableload.example
{
    /// <summary>
    /// The caller's part: loads one order into the grids, prints it and its VAT rows, pays it with
    /// one payment method and prints the stored receipt.
    /// Arguments: connection string, order id, payment method id.
    /// </summary>
    static class program
    {
        /// <summary>
        /// Fixed settings that the beall handler serves to the loader; a name missing here gets an
        /// empty string.
        /// </summary>
        static readonly Dictionary<string, string> beallitasok = new Dictionary<string, string>
        {
            { "penztartipus", "3" },
            { "vonalkodpenztarport", "COM1" },
            { "szernev", "Szervizdij" },
            { "szervizafa", "0" },
            { "afaosszevonas", "0" },
            { "futardijmegnevezes", "Kiszallitas" },
            { "kdskibe", "0" },
            { "kds", "" },
            { "nullaforintos", "0" },
            { "szervizdijszamlatetel", "1" },
            { "gyorsgomb", "" },
            { "szamla_penznem", "1" },
            { "szamla_bor", "0" },
        };

        static int Main(string[] args)
        {
            // The program needs exactly three arguments; any other count prints usage and exits
            // with 2 before touching the database.
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: tableload.example <connection string> <order id> <payment method id>");
                return 2;
            }
            string kapcsolat = args[0];
            // Convert.ToInt64 throws on text that is not a whole number, so bad ids stop the
            // program here.
            long asztalrendelesid = Convert.ToInt64(args[1]);
            long fizetoeszkozid = Convert.ToInt64(args[2]);

            forgalommezoktype forgalommezok = new forgalommezoktype();
            using (MySqlConnection db = new MySqlConnection(kapcsolat))
            {
                db.Open();
                using (MySqlCommand cmd = new MySqlCommand("SELECT * FROM szinkron", db))
                using (MySqlDataReader rdr = cmd.ExecuteReader())
                {
                    // Only the first row of szinkron is read.
                    rdr.Read();
                    // Every public property of forgalommezoktype needs a szinkron column of the
                    // same name whose value converts to Int64.
                    foreach (var mezo in typeof(forgalommezoktype).GetProperties())
                        mezo.SetValue(forgalommezok, Convert.ToInt64(rdr[mezo.Name]));
                }
            }

            // Grouping 1, rounding 0, workstation 1, user 1, place 1, workday 1, service mode 0.
            asztalfeltolt asztal = new asztalfeltolt(asztalrendelesid, 1, 1, 0, kapcsolat, 1, forgalommezok, 1, 1, 0);
            asztal.hibaa += hiba => Console.Error.WriteLine("error: " + hiba);
            // The workstation argument is ignored, so each setting has one value for every
            // machine.
            asztal.beall += (nev, gepid) => beallitasok.ContainsKey(nev) ? beallitasok[nev] : "";
            asztal.prioreladas_vissza += penztargep.eladas;

            asztal.asztalfeltoltes();
            Console.WriteLine("Order " + asztalrendelesid + ", " + asztal.asztaln);
            foreach (termekgridtype_alap vendeg in asztal.termekgrid)
            {
                // Slots without products print nothing, not even their totals or VAT rows.
                if (vendeg.termekek.Count == 0) continue;
                Console.WriteLine("Slot " + vendeg.vendeg_idx + ":");
                foreach (termekgridtyp_alap termek in vendeg.termekek)
                {
                    // Modifier names are trimmed and shown in parentheses only when something is
                    // left.
                    Console.WriteLine("  " + termek.termeknev_teljes + "  " + termek.darab + "  " + termek.termekarmod + globals.alappenznem
                        + (termek.modositonevek.Trim() != "" ? "  (" + termek.modositonevek.Trim() + ")" : ""));
                }
                Console.WriteLine("  vendegar " + vendeg.vendegar + ", vendegkedvezmeny " + vendeg.vendegkedvezmeny + ", vendegosszeg " + vendeg.vendegosszeg);
                // VAT rows are computed per slot, with the service-charge name and VAT taken from
                // the same settings table the loader reads.
                foreach (afabonttype sor in globals.afabontas(vendeg, globals.aktszerviz, null, globals.alappenzkerek, beallitasok["szernev"], beallitasok["szervizafa"]))
                {
                    Console.WriteLine("  VAT " + sor.gyorsnev + ": net " + sor.netto + ", VAT " + sor.afa + ", gross " + sor.brutto);
                }
            }

            asztal.fizetes(fizetoeszkozid);
            using (MySqlConnection db = new MySqlConnection(kapcsolat))
            {
                db.Open();
                // Sorting by szamlakid descending with LIMIT 1 shows only the newest receipt when
                // an order has several.
                using (MySqlCommand cmd = new MySqlCommand("SELECT nyomtatkep, vegossz, afabontas FROM rendeles_szamlak WHERE sz_asztal_rendeles_id = @id ORDER BY szamlakid DESC LIMIT 1", db))
                {
                    cmd.Parameters.AddWithValue("@id", asztalrendelesid);
                    using (MySqlDataReader rdr = cmd.ExecuteReader())
                    {
                        // If no receipt row exists after payment, the program exits with 1.
                        if (!rdr.Read())
                        {
                            Console.WriteLine("No receipt was stored.");
                            return 1;
                        }
                        Console.WriteLine("Receipt lines:\n" + rdr["nyomtatkep"] + "\nTotals:\n" + rdr["vegossz"] + "\nVAT:\n" + rdr["afabontas"]);
                    }
                }
            }
            return 0;
        }
    }
}
