/*
 * Plain holder for three flags and three JSON strings, one pair per data kind; the flags start
 * false and the strings start empty.
 */
namespace VellaLia
{
    /// <summary>
    /// 機器から読み取った計測データ（読出し画面の種類ごとのJSON）
    /// </summary>
    class Cls_ReadingHrjVitalData
    {
        public bool bVitalDataExist = false;    // バイタルデータあり
        public bool bHightDataExist = false;    // 身長データあり
        public bool bWeightDataExist = false;   // 体重データあり

        public string VitalDataJson = "";       // バイタルデータのJSON
        public string HightDataJson = "";       // 身長データのJSON
        public string WeightDataJson = "";      // 体重データのJSON
    }
}
