/*
 * Integration tests that run against the shared test database. They check that
 * globals.fruigloginsert writes a log row and advances the fruitlog counter, and that a failed
 * insert is reported through the loader's error event. They also check how setting the active
 * discount ids loads or clears the per-category percentage tables. Each test builds a loader
 * first, because the globals calls under test depend on the ids, counters and error route that
 * construction sets up.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using Xunit;
using tableload;

namespace tableload.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Collects every message raised through the hibaa event of the loader built by Betolto.
        /// </summary>
        readonly List<string> hibak = new List<string>();

        /// <summary>
        /// The constructor values 7, 3, 5, 2 and 11 are the ones the first test expects back in the
        /// stored log row.
        /// </summary>
        asztalfeltolt Betolto(forgalommezoktype mezok)
        {
            asztalfeltolt betolto = new asztalfeltolt(7, 1, 3, 0, TestDb.Kapcsolat, 5, mezok, 2, 11, 0);
            // The instance is returned but the tests discard it; only this subscription and the
            // construction itself matter.
            betolto.hibaa += hiba => hibak.Add((string)hiba);
            return betolto;
        }

        [Fact]
        public void FruigloginsertStoresRowAndMovesCounter()
        {
            // Starting from the live counter makes the next id, counter + 1, one that does not
            // exist yet.
            long szamlalo = Convert.ToInt64(TestDb.Ertek("SELECT fruitlog FROM szinkron"));
            forgalommezoktype mezok = new forgalommezoktype { fruitlog = szamlalo };
            Betolto(mezok);

            fruitlogtype log = new fruitlogtype(3);
            log.tipus = logtipusok.zaras;
            log.asztal_id = 4;
            log.field1 = "42";
            using (MySqlConnection db = new MySqlConnection(TestDb.Kapcsolat))
            {
                db.Open();
                using (MySqlTransaction tr = db.BeginTransaction())
                {
                    globals.fruigloginsert(log, tr);
                    tr.Commit();
                }
            }

            Assert.Empty(hibak);
            // The assertions expect the insert to advance the in-memory counter and the szinkron
            // row by exactly one.
            Assert.Equal(szamlalo + 1, mezok.fruitlog);
            Assert.Equal(szamlalo + 1, Convert.ToInt64(TestDb.Ertek("SELECT fruitlog FROM szinkron")));
            // Expected order: type, gep_id 3, user 5, helyszin 2, munkanap 11, order 7, then the
            // log's own table 4 and field1 42; field2 was never set and stays NULL.
            Assert.Equal("zaras|3|5|2|11|7|4|42|NULL", TestDb.Ertek(
                "SELECT CONCAT_WS('|', tipus, gep_id, user_id, helyszin_id, munkanap_id, asztal_rendeles_id, asztal_id, field1, IFNULL(field2, 'NULL')) FROM fruitlog WHERE fruitlogid = " + (szamlalo + 1)));
        }

        [Fact]
        public void FruigloginsertReportsFailedInsertToCaller()
        {
            // INSERT IGNORE keeps this setup repeatable: if row 900000 already exists, the
            // statement adds nothing and raises no error.
            TestDb.Vegrehajt("INSERT IGNORE INTO fruitlog (fruitlogid, tipus) VALUES (900000, 'foglalt')");
            // With the counter at 899999, the next insert targets id 900000, which is already
            // taken.
            forgalommezoktype mezok = new forgalommezoktype { fruitlog = 899999 };
            Betolto(mezok);

            using (MySqlConnection db = new MySqlConnection(TestDb.Kapcsolat))
            {
                db.Open();
                using (MySqlTransaction tr = db.BeginTransaction())
                {
                    globals.fruigloginsert(new fruitlogtype(3) { tipus = logtipusok.fizetes }, tr);
                    // Rolling back leaves the table as it was; the preexisting row must still read
                    // foglalt.
                    tr.Rollback();
                }
            }

            // A duplicate key must produce exactly one reported error whose text contains
            // Duplicate.
            Assert.Single(hibak);
            Assert.Contains("Duplicate", hibak[0]);
            Assert.Equal("foglalt", TestDb.Ertek("SELECT tipus FROM fruitlog WHERE fruitlogid = 900000"));
        }

        [Fact]
        public void AktkedvezmenyLoadsCategoryPercentages()
        {
            TestDb.Vegrehajt("DELETE FROM kedvezmeny_kategoria WHERE kedvezmeny_id = 901");
            TestDb.Vegrehajt("INSERT INTO kedvezmeny_kategoria (kedvezmeny_id, kategoria_id, kedvezmeny_szazalek) VALUES (901, 10, 15), (901, 11, NULL)");
            Betolto(new forgalommezoktype());

            globals.aktkedvezmeny = 901;
            // A NULL kedvezmeny_szazalek is expected to load as 0 percent.
            Assert.Equal(new Dictionary<long, double> { { 10, 15 }, { 11, 0 } }, globals.kedvezmeny_kategoria);

            // Setting -1 must clear the category table.
            globals.aktkedvezmeny = -1;
            Assert.Empty(globals.kedvezmeny_kategoria);
            Assert.Empty(hibak);
        }

        [Fact]
        public void VipAktkedvezmenyLoadsOnlyValidDiscount()
        {
            TestDb.Vegrehajt("DELETE FROM kedvezmeny WHERE kedvezmenyid IN (902, 903)");
            TestDb.Vegrehajt("DELETE FROM kedvezmeny_kategoria WHERE kedvezmeny_id IN (902, 903)");
            TestDb.Vegrehajt("INSERT INTO kedvezmeny (kedvezmenyid, kedvezmeny_nev, valid) VALUES (902, 'VIP', 1), (903, 'Lejart', 0)");
            TestDb.Vegrehajt("INSERT INTO kedvezmeny_kategoria (kedvezmeny_id, kategoria_id, kedvezmeny_szazalek) VALUES (902, 10, 20), (903, 10, 50)");
            Betolto(new forgalommezoktype());

            globals.vip_aktkedvezmeny = 902;
            Assert.Equal(902, globals.vip_aktkedvezmeny);
            Assert.Equal(new Dictionary<long, double> { { 10, 20 } }, globals.vip_kedvezmeny_kategoria);

            globals.vip_aktkedvezmeny = 903;
            // Discount 903 has valid = 0, so setting it is expected to fall back to -1 with an
            // empty table, even though its category rows exist.
            Assert.Equal(-1, globals.vip_aktkedvezmeny);
            Assert.Empty(globals.vip_kedvezmeny_kategoria);
            Assert.Empty(hibak);
        }
    }
}
