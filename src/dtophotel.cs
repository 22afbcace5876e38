/*
 * Two plain data holders with only auto-properties and no behaviour. The longer one adds a
 * nullable lastvisit, so an absent date stays null rather than DateTime.MinValue.
 */
using System;
using System.Windows;

namespace tableload
{
    public class kaszinovendegtipus
    {
        public string nev { get; set; }
        public string grade { get; set; }
        public string uid { get; set; }
    }

    public class kaszinotype
    {
        public string uuid { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string grade { get; set; }
        public string message { get; set; }
        public string note { get; set; }
        public string portrait { get; set; }
        public DateTime? lastvisit { get; set; }
    }
}
