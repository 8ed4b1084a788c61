/*
 * Data holder for release notes: version, date, support text and a list of sections, each a header
 * with line items. The updater raises it through OnReleaseNotesAvailable.
 */
using System;
using System.Collections.Generic;

namespace LANNOLIX.Updater
{
    public class ReleaseNotes
    {
        public class NotesSection
        {
            public string Header;
            public List< string > LineItems;
        }

        public string Version;
        public string Date;
        public List< NotesSection > Notes;
        public string SupportInfo;
    }
}
