namespace tableload
{
    /// <summary>
    /// Plain data holder with no logic of its own. The eddigfelhasznalt fields are running totals
    /// carried from item to item. utolsoelem is 1 only on the last item and 0 on the others.
    /// </summary>
    public class menuarany
    {
        public long menu_id { get; set; }
        public double menufizetendoosszeg { get; set; }
        public double menuteljesar { get; set; }
        public int menutetelekszama { get; set; } //menütételek szama
        public double menutetelekosszege { get; set; } //menütételek összesített menüárban lévő összege
        public int utolsoelem { get; set; } // 0 = NEM UTOLSÓ ELEM, 1 = UTOLSÓ ELEM
        public double eddigfelhasznalt { get; set; } //eddig az itemig felhasznált menüár
        public double eddigfelhasznalt_teljes { get; set; } //teljesár
        public double menudarabszam { get; set; }

    }
}
