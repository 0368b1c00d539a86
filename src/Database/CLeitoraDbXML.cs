/*
 * Reader for the XML source; it computes no next key and getUltimoKey always returns -1.
 */
using System;
using System.Data.SqlClient;

namespace QCImportLib.Database
{
    public class CLeitoraDbXML : CLeitoraDb
    {
        public CLeitoraDbXML(CDatabaseXML pDatabase)
            : base(pDatabase)
        {
        }

        public override int getUltimoKey(String pCampo, String pTabela)
        {
            return -1;
        }
    }
}
