/*
 * Loads metagame scores from the account database and keeps them, in one of two modes. The kind
 * constructor tracks a single kind's score so it can be updated. The account-only constructor
 * loads a table of every kind's score for reading. Rows missing from storage are filled in memory
 * with default scores of zero.
 */
using System;
using System.Collections.Generic;
using Galtenor.Engine.Account;
using Galtenor.Engine.Events;
using Galtenor.Engine.Metagames;

namespace Galtenor.Engine.Metagames
{
    public class MetagameScoreManager
    {
        private Account.Account account;
        
        private MetagameKind metagameKind;
        private MetagameScore metagameScore;
        
        private Dictionary<MetagameKind, MetagameScore> metagamesScoreDict;
        
        public MetagameScoreManager(Account.Account account, MetagameKind metagameKind)
        {
            this.account = account;
            this.metagameKind = metagameKind;
            
            ReadMetagameScore();
        }
        
        public MetagameScoreManager(Account.Account account)
        {
            this.account = account;
            
            ReadMetagamesScore();
        }
        
        /// <summary>
        /// Works only on an instance built with the account-only constructor, because the other
        /// constructor leaves the dictionary unset. Returns the score as text.
        /// </summary>
        public String GetScore(MetagameKind metagameKind)
        {
            return this.metagamesScoreDict[metagameKind].Score.ToString();
        }
        
        /// <summary>
        /// Keeps only the best score. With 120 stored, a score of 100 is ignored, while 150 is kept
        /// and written to the database. Does nothing in the all-kinds mode, where no single score
        /// is loaded.
        /// </summary>
        public void UpdateScore(int score)
        {
            if (this.metagameScore == null || this.metagameScore.Score >= score) 
                return;
            
            this.metagameScore.Score = score;    
            account.Database.UpdateMetagameScore(this.metagameScore);
        }
        
        private void ReadMetagamesScore()
        {
            var allKinds = Enum.GetValues(typeof(MetagameKind));
            
            this.metagamesScoreDict = account.Database.SelectMetagamesScore();
            if (this.metagamesScoreDict == null)
                this.metagamesScoreDict = new Dictionary<MetagameKind, MetagameScore>();
                
            // Covers every enum value, Unknown included; the count check skips the loop when each
            // kind already has an entry.
            if (this.metagamesScoreDict.Count < allKinds.Length)
            {
                foreach (MetagameKind kind in allKinds)
                {
                    if (!this.metagamesScoreDict.ContainsKey(kind)) 
                        this.metagamesScoreDict[kind] = new MetagameScore { MetagameKind = kind };
                }    
            }
        }
        
        private void ReadMetagameScore()
        {
            // A kind with no stored row gets an in-memory score of 0; it reaches the database only
            // if a later UpdateScore raises it.
            this.metagameScore = account.Database.SelectMetagameScore(this.metagameKind);            
            if (this.metagameScore == null) 
                this.metagameScore = new MetagameScore { MetagameKind = this.metagameKind };
        }
    }    
}
