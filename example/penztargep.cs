// Stand-in for the fiscal cash register, a device that is not rebuilt here. It prints the bill that
// fizetes hands it and answers success with a transaction number made from the receipt id.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace tableload.example
{
    static class penztargep
    {
        public static prioreladasvalasztype eladas(termekgridtype_alap fizetgrid, List<fizetestype> fizetoeszkozok,
            ObservableCollection<afabonttype> afalist,
            double szamlaosszeg, string rendelesszam, double kerekites, double futardijbrutto,
            string asztal, int maradekkiutes, List<fizetestype> borravalo, double van_ugyfel_fizetes_pont, vivovalasz tranzakcioadatok, int visszajaro, long? szamlakid, object egyebinfo)
        {
            Console.WriteLine("Cash register (stand-in): receipt " + szamlakid + ", table " + asztal + ", " + globals.szamformaz(szamlaosszeg) + globals.alappenznem);
            foreach (afabonttype sor in afalist)
            {
                Console.WriteLine("  VAT " + sor.gyorsnev + ": net " + sor.netto + ", VAT " + sor.afa + ", gross " + sor.brutto);
            }
            prioreladasvalasztype valasz = new prioreladasvalasztype();
            valasz.siker = 1;
            valasz.transzam = "PG-" + szamlakid;
            return valasz;
        }
    }
}
