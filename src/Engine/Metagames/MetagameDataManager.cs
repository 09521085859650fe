/*
 * Loads and stores the saved data string for one metagame kind through the account's database. The
 * constructor reads the record once and keeps it in memory; Parse hands that string to an optional
 * parser, and the Update overloads write a new string back, the two-argument one also updating the
 * score inside one database transaction.
 */
using Galtenor.Analytics;
using Galtenor.Engine.Database;

namespace Galtenor.Engine.Metagames
{
    public class MetagameDataManager : IMetagameDataManagerCallbacks
    {
        private Account.Account account;
        private MetagameKind metagameKind;
        private MetagameData metagameData;

        private IMetagameDataParser parser;

        private MetagameScoreManager scoreManager;

        public MetagameDataManager(Account.Account account, MetagameKind metagameKind,
            IMetagameDataParser parser, MetagameScoreManager scoreManager = null)
        {
            this.account = account;
            this.metagameKind = metagameKind;

            this.parser = parser;
            this.scoreManager = scoreManager;

            ReadMetagameData();
        }

        public void Parse()
        {
            if (parser == null)
            {
                return;
            }

            // Init comes first so the parser has this manager as its callbacks before it starts
            // reading the data.
            parser.Init(this);
            parser.Parse(metagameData.Data);
        }

        public void Update(string data)
        {
            metagameData.Data = data;
            account.Database.UpdateMetagameData(metagameData);
        }

        public void Update(string data, int score)
        {
            // The data write and the score update run as one named transaction; with no score
            // manager only the data is written.
            account.Database.RunInTransaction("MetagameDataManager.Update", () =>
            {
                Update(data);
                if (scoreManager != null)
                {
                    scoreManager.UpdateScore(score);
                }
            });
        }

        private void ReadMetagameData()
        {
            metagameData = account.Database.SelectMetagameData(metagameKind);
            // With no stored record, starts from an in-memory record holding an empty string;
            // nothing is written until Update is called.
            if (metagameData == null)
            {
                metagameData = new MetagameData()
                {
                    MetagameKind = metagameKind,
                    Data = string.Empty
                };
            }
        }
    }
}
