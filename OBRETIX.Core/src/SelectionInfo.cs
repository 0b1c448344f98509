/*
 * Carries one selection's id, name, handicap text and sort position; the constructor sets all
 * four, and public setters can change them afterwards.
 */
namespace OBRETIX.Core.TO
{
    public class SelectionInfo
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Handicap { get; set; }
        public int Sort { get; set; }
        public SelectionInfo(long id, string name, string handicap, int sort)
        {
            Id = id;
            Name = name;
            Handicap = handicap;
            Sort = sort;
        }
    }
}
