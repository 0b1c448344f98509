/*
 * Ties one bet id to two groups of linked values, TO and SL, each made of an odd, a side and a
 * list of bet ids. Every field has a public setter, so callers fill in the groups after
 * construction.
 */
using System.Collections.Generic;
using OBRETIX.BetfairAPI.TO;

namespace OBRETIX.Core.TO
{
    public class BetRelationship
    {
        private string betId;

        private double toOdd;
        private Side toSide;
        private List<string> toIds;

        private double slOdd;
        private Side slSide;
        private List<string> slIds;

        /// <summary>
        /// Both groups start empty, with odd 0, side BACK and a new empty list, so the id lists are
        /// never null unless a caller assigns null.
        /// </summary>
        public BetRelationship(string betId)
        {
            this.betId = betId;

            this.toOdd = 0;
            this.toSide = Side.BACK;
            this.toIds = new List<string>();

            this.slOdd = 0;
            this.slSide = Side.BACK;
            this.slIds = new List<string>();
        }

        public string BetId
        {
            get { return betId; }
            set { betId = value; }
        }

        public double TOOdd
        {
            get { return toOdd; }
            set { toOdd = value; }
        }

        public Side TOSide
        {
            get { return toSide; }
            set { toSide = value; }
        }

        /// <summary>
        /// The getter returns the live list, so ids added through it change this object directly.
        /// </summary>
        public List<string> TOIds
        {
            get { return toIds; }
            set { toIds = value; }
        }

        public double SLOdd
        {
            get { return slOdd; }
            set { slOdd = value; }
        }

        public Side SLSide
        {
            get { return slSide; }
            set { slSide = value; }
        }

        public List<string> SLIds
        {
            get { return slIds; }
            set { slIds = value; }
        }

    }
}
