/*
 * Holds four integers, an index, an id and a value before and after, as settable properties filled
 * by the constructor.
 */
namespace Branelor.DataInterface {
    class DigiToEventInfo {
        public DigiToEventInfo(int index, int id, int valBefore, int valAfter) {
            this.index = index;
            this.id = id;
            this.valBefore = valBefore;
            this.valAfter = valAfter;
        }

        public int index { get; set; }
        public int id { get; set; }
        public int valBefore { get; set; }
        public int valAfter { get; set; }
    }
}
