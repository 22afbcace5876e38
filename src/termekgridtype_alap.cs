/*
 * Holds one guest's order lines and keeps a second view of them split by round. termekek is the
 * master list; its CollectionChanged handler files each added item into termekkorok[kor_szam + 1],
 * or into termekkorok[0] when getalapbontas() returns 3. On removal it takes out the first entry
 * with a matching rendelesid. Each added item's korchange event is wired to the virtual korchange
 * method. A pass without errors ends by raising adatvaltozas.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace tableload
{
    public class termekgridtype_alap
    {
        public int vendeg_idx { get; set; }
        public double vendegar { get; set; }
        public double vendegkedvezmeny { get; set; }
        public double vendegszervizdij { get; set; }
        /// <summary>
        /// Rounds only the service charge, to a whole number, halves away from zero: vendegar 1000
        /// with vendegszervizdij 112.5 gives 1113.
        /// </summary>
        public double vendegosszeg { get { return vendegar + Math.Round(vendegszervizdij, MidpointRounding.AwayFromZero); } }
        public ObservableCollection<termekgridtyp_alap> termekek { get; set; }
        public ObservableCollection<termekgridtyp_alap>[] termekkorok { get; set; }

        public termekgridtype_alap()
        {
            termekek = new ObservableCollection<termekgridtyp_alap>();
            termekek.CollectionChanged += termekek_CollectionChanged;

            // Twenty slots: slot 0 holds round -1, or every item when getalapbontas() returns 3,
            // and slots 1..19 hold rounds 0..18. Any other kor_szam throws on indexing and ends in
            // globals.hiba.
            termekkorok = new ObservableCollection<termekgridtyp_alap>[20];
            for(int i = 0; i < termekkorok.Length; i++)
            {
                termekkorok[i] = new ObservableCollection<termekgridtyp_alap>();
            }
        }


        public event EventHandler adatvaltozas;

        /// <summary>
        /// Receives the korchangetype built by termekgridtyp_alap as its sender argument; empty
        /// here.
        /// </summary>
        public virtual void korchange(object sender)
        {

        }
        /// <summary>
        /// Queried again for every item on both add and remove, so the global mode decides which
        /// round list is searched at that moment.
        /// </summary>
        public virtual int getalapbontas()
        {
            return globals.alapbontas;
        }
        private void termekek_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // A Replace files the new item like an Add, then takes the old one out like a
                // Remove.
                if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
                {
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        var currentElement = (termekgridtyp_alap)e.NewItems[i];
                        currentElement.korchange += new termekgridtyp_alap.korch(korchange);

                        if (getalapbontas() == 3)
                        {
                            termekkorok[0].Add(currentElement);
                        }
                        else
                        {
                            termekkorok[currentElement.kor_szam + 1].Add(currentElement);
                        }
                    }
                }

                // Reset carries no items, so it only empties the round lists.
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    for (int i = 0; i < termekkorok.Length; i++)
                    {
                        if (termekkorok[i].Count > 0) termekkorok[i].Clear();
                    }
                }

                if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
                {
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        //remove handling code 
                        var currentElement = (termekgridtyp_alap)e.OldItems[i];
                        if (getalapbontas() == 3)
                        {
                            // Removes only the first entry whose rendelesid matches; j marks the
                            // hit and ends the loop, so items sharing a rendelesid go one per old
                            // item.
                            for (int j = 0, x = 0; x < termekkorok[0].Count && j == 0; x++)
                            {
                                if (termekkorok[0][x].rendelesid == currentElement.rendelesid)
                                {
                                    termekkorok[0].RemoveAt(x);
                                    j = 1;
                                }
                            }
                        }
                        else
                        {
                            // Searches the list for the item's current kor_szam.
                            for (int j = 0, x = 0; x < termekkorok[currentElement.kor_szam + 1].Count && j == 0; x++)
                            {
                                if (termekkorok[currentElement.kor_szam + 1][x].rendelesid == currentElement.rendelesid)
                                {
                                    termekkorok[currentElement.kor_szam + 1].RemoveAt(x);
                                    j = 1;
                                }
                            }
                        }
                    }
                }
                // Raised with null event arguments after every action handled without error,
                // including Move, which otherwise changes nothing here.
                if (adatvaltozas != null) adatvaltozas(this, null);
            }
            catch (Exception x)
            {
                // Failures are passed to globals.hiba, and adatvaltozas is not raised in that
                // case.
                globals.hiba(x.Message + x.StackTrace);
            }
        }
        
    }
}
