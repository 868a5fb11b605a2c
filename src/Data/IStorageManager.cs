/*
 * Declares the storage contract for cards: lookup by id and type, adding and updating single
 * cards, properties or whole tables, a club card log that can be queried by period, and committing
 * or rejecting pending changes.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Pelrinex.Data
{
    interface IStorageManager
    {
        void AcceptChanges();
        void Add(Card card);
        void AddToLog(Card card);
        void ClearClubCardTable();
        void ClubCardLog_Clear();
        IEnumerable<ClubCardLogEntity> ClubCardLogTable(params System.DateTime[] period);
        DataTable ClubCardTable();
        TCard Find<TCard>(string id) where TCard : Card, new();
        Card Find(string id, System.Type type);
        void RejectChanges();
        void Update(string id, string property, object value);
        void Update(Card card);
        void Update(DataTable table);
    }
}
