/*
 * Holds the capture details read from one image's EXIF metadata, as display strings plus a parsed
 * date and f-number. Clear resets every field to placeholders ("N/A", zeroed date parts). The
 * constructor calls Clear, and GetData calls it again before reading. GetData then looks up each
 * tag in the bitmap's property id list and fills a field only when its tag is present. The date is
 * read as fixed-position ASCII, the ISO value as a 16-bit number, and the exposure and f-number as
 * fractions of two 32-bit numbers.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;

namespace FXKernel {
	/// <summary>
	/// EXIF情報のシステム内での取扱用
	/// </summary>
	public class EXIFData {
		#region 変数、型の宣言
		/// <summary>日付データ部</summary>
		public string ExifDateYear;
		public string ExifDateMonth;
		public string ExifDateDay;
		public string ExifDateHour;
		public string ExifDateMinute;
		public string ExifDateSecond;
		/// <summary>
		/// Stays DateTime.MinValue when the image has no date tag, but GetData sets it to
		/// 2000-01-01 when the tag exists and cannot be parsed.
		/// </summary>
		public DateTime ExifDateTime;
		#endregion

		public string ExifISOSpeedRatings;
		public string ExifExposureTime;
		public string ExifMaker;
		public string ExifModel;
		public string ExifFNumberStr;
		/// <summary>
		/// Numeric form of ExifFNumberStr; it is 0 when the tag is absent.
		/// </summary>
		public double ExifFNumber;

		#region コンストラクタ
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public EXIFData(){
			//検査用に日付要因を0000/00/00 00:00:00にしておく
			Clear(); //データをクリアする
		}
		#endregion

		#region Clear
		/// <summary>
		/// EXIF情報をクリア
		/// </summary>
		public void Clear() {
			ExifDateYear = "0000";
			ExifDateMonth = "00";
			ExifDateDay = "00";
			ExifDateHour = "00";
			ExifDateMinute = "00";
			ExifDateSecond = "00";
			ExifDateTime = DateTime.MinValue;
			ExifISOSpeedRatings = "N/A";
			ExifExposureTime = "N/A";
			ExifModel = "N/A";
			ExifMaker = "N/A";
			ExifFNumberStr = "N/A";
			ExifFNumber = 0;
		}
		#endregion

		#region GetData
		/// <summary>
		/// 画像からEXIF情報を取り出す
		/// </summary>
		public void GetData(Bitmap bmp) {
			//exifから撮影日時（YYYY:MM:DD HH:mm:dd）を取り出す
			int[] propList = bmp.PropertyIdList;//画像の全EXIF情報リストを取得
			int index;
			PropertyItem pItem;
			Clear(); //前の画像のEXIF情報を残さない

			//撮影日時を取得
			index = Array.IndexOf(propList, 0x9003);
			if (index != -1) {
				try {
					// The position found in PropertyIdList is reused as the position in
					// PropertyItems, so the two arrays are taken to be in the same order.
					pItem = bmp.PropertyItems[index];
					// The fixed offsets follow the "YYYY:MM:DD HH:mm:ss" layout: "2010:03:15
					// 12:34:56" gives "2010", "03", "15", "12", "34", "56".
					ExifDateYear = Encoding.ASCII.GetString(pItem.Value, 0, 4);
					ExifDateMonth = Encoding.ASCII.GetString(pItem.Value, 5, 2);
					ExifDateDay = Encoding.ASCII.GetString(pItem.Value, 8, 2);
					ExifDateHour = Encoding.ASCII.GetString(pItem.Value, 11, 2);
					ExifDateMinute = Encoding.ASCII.GetString(pItem.Value, 14, 2);
					ExifDateSecond = Encoding.ASCII.GetString(pItem.Value, 17, 2);
					//Dateオブジェクトを生成する
					ExifDateTime = new DateTime(
									Convert.ToInt32(ExifDateYear),
									Convert.ToInt32(ExifDateMonth),
									Convert.ToInt32(ExifDateDay),
									Convert.ToInt32(ExifDateHour),
									Convert.ToInt32(ExifDateMinute),
									Convert.ToInt32(ExifDateSecond));
				} catch (Exception) {
					//失敗した場合最小値にしておく
					ExifDateYear = "0000";
					// Resets any date parts that were already filled before the failing step.
					ExifDateMonth = "00";
					ExifDateDay = "00";
					ExifDateHour = "00";
					ExifDateMinute = "00";
					ExifDateSecond = "00";
					ExifDateTime = new DateTime(2000,1,1,0,0,0);
				}
			}

			//ISO Speed Ratings
			index = Array.IndexOf(propList, 34855);
			if (index != -1) {
				pItem = bmp.PropertyItems[index];
				// Low byte first: bytes 0x90, 0x01 give 1*256+144 = 400.
				int iTemp = pItem.Value[1] * 256 + pItem.Value[0];
				ExifISOSpeedRatings = iTemp.ToString();
			} else {
				index = Array.IndexOf(propList, 41493);
				if (index != -1) {
					pItem = bmp.PropertyItems[index];
					long A, B;
					// A is the numerator and B the denominator, each four bytes with the low byte
					// first.
					A = (long)pItem.Value[3] * 256 * 256 * 256 + pItem.Value[2] * 256 * 256 + pItem.Value[1] * 256 + pItem.Value[0];
					B = (long)pItem.Value[7] * 256 * 256 * 256 + pItem.Value[6] * 256 * 256 + pItem.Value[5] * 256 + pItem.Value[4];
					if (A > B) {
						// Integer division drops any remainder: 3200/1 gives "3200", while 1/3
						// gives "1/3".
						ExifISOSpeedRatings = (A/B).ToString("0");
					} else {
						ExifISOSpeedRatings = "1/" + (B/A).ToString("0");
					}
				} else {
					ExifISOSpeedRatings = "N/A";
				}
			}

			//Exposure Time
			index = Array.IndexOf(propList, 33434);
			if (index != -1) {
				pItem = bmp.PropertyItems[index];
				long A, B;
				A = (long)pItem.Value[3] * 256 * 256 * 256 + pItem.Value[2] * 256 * 256 + pItem.Value[1] * 256 + pItem.Value[0];
				B = (long)pItem.Value[7] * 256 * 256 * 256 + pItem.Value[6] * 256 * 256 + pItem.Value[5] * 256 + pItem.Value[4];
				// Values above one show as a decimal and shorter ones as 1/x: A=1, B=250 gives
				// "1/250", and A=5, B=2 gives "2.5".
				if (A > B) {
					ExifExposureTime = ((double)A/B).ToString("0.##");
				} else {
					ExifExposureTime = "1/" + ((double)B/A).ToString("0.##");
				}
			} else {
				ExifExposureTime = "N/A";
			}

			//Camera Model
			index = Array.IndexOf(propList, 272);
			if (index != -1) {
				pItem = bmp.PropertyItems[index];
				// Trailing NUL padding is trimmed and the text is uppercased, so "Canon\0" becomes
				// "CANON".
				ExifModel = Encoding.ASCII.GetString(pItem.Value).TrimEnd('\0').ToUpper();
			} else {
				ExifModel = "N/A";
			}

			//Manufacturer
			index = Array.IndexOf(propList, 271);
			if (index != -1) {
				pItem = bmp.PropertyItems[index];
				ExifMaker = Encoding.ASCII.GetString(pItem.Value).TrimEnd('\0').ToUpper();
			} else {
				ExifMaker = "N/A";
			}

			//F Number
			index = Array.IndexOf(propList, 33437);
			if (index != -1) {
				pItem = bmp.PropertyItems[index];
				long A, B;
				A = (long)pItem.Value[3] * 256 * 256 * 256 + pItem.Value[2] * 256 * 256 + pItem.Value[1] * 256 + pItem.Value[0];
				B = (long)pItem.Value[7] * 256 * 256 * 256 + pItem.Value[6] * 256 * 256 + pItem.Value[5] * 256 + pItem.Value[4];
				// A=28, B=10 gives 2.8, and the string keeps one decimal place, "2.8".
				ExifFNumber = (double)A / B;
				ExifFNumberStr = ExifFNumber.ToString("0.0");
			} else {
				ExifFNumberStr = "N/A";
				ExifFNumber = 0;
			}

		}
		#endregion

	}

}
