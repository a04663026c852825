/*
 * Builds the timeline's display text, converts events between server dictionaries and
 * `TimelineData` trees, and requests avatar and snapshot data for the players those events
 * mention. The formatting methods share one static `StringBuilder` and one `TextTagParser`, so
 * each one clears the builder, fills it and returns a copy before the next call. On the receive
 * path, `ParseTimeline` or `ParseTimelineForFollow` turns each event dictionary into a
 * `TimelineData` with `ParseEventToTimeline`, which recurses up to three levels;
 * `ConnectDummySubEvent` then fills any empty sub-event slot and the result is stored in a
 * container. After that, `CompleteReceiveTimelines` gathers player IDs that have no data yet and
 * sends them through `RegisterAndRequestPlayers`, in batches of at most 40 IDs per request. Battle
 * records run the other way: `ParseRecordsToEvent` builds an event dictionary from them, and that
 * dictionary goes through the same parser.
 */
namespace Pelrania {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using UnityEngine;

	//------------------------------------------------------------------------
	// タイムライン ヘルパー
	//------------------------------------------------------------------------
	public class TimelineDataHelper {
		private const int MaxSnapshotKeysPerRequest = 3;
		/// <summary>
		/// Batch size for avatar and snapshot requests. For example, 95 new player IDs go out as
		/// three requests holding 40, 40 and 15 IDs.
		/// </summary>
		private const int MaxPlayerIDsPerRequest = 40;

		// プレイヤーアバター要求ハッシュ
		private static HashSet<string> requestedAvatars = new HashSet<string>();

		// テキスト構築用
		private static StringBuilder builder = new StringBuilder();
		/// <summary>
		/// Shared by every text-building method below. Each of those methods resets
		/// `builder.Length` to 0 and overwrites the parser's preset slots, so a returned string
		/// must be taken before another helper call is made.
		/// </summary>
		private static TextTagParser parser = new TextTagParser();

		//--------------------------------------------------------------------
		public TimelineDataHelper() {
		}

		//--------------------------------------------------------------------
		// 文字列から列挙値に変換
		public static T GetEnumType<T>(string name)
		{
			// Underscores are removed and case is ignored, so "ally_status" matches a member named
			// AllyStatus. `Enum.Parse` throws `ArgumentException` when nothing matches, and a null
			// name throws at `Replace`.
			return (T)Enum.Parse(typeof(T), name.Replace("_", string.Empty), true);
		}

		//--------------------------------------------------------------------
		// 日時を日時文字列に変換
		public static string GetDateTimeNetString(DateTime dateTime) {
			// The 'T' and 'Z' are written as literal characters. `ToString` does not convert the
			// value, so the clock fields are written exactly as they are stored in `dateTime`,
			// whatever its `Kind`.
			return dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
		}

		//--------------------------------------------------------------------
		// 日時文字列から日時を変換
		public static DateTime GetDateTimeByNetString(string str) {
			// Only a string of exactly 24 characters is read, using the layout
			// `GetDateTimeNetString` writes. Digits are taken by fixed position: 0–3 year, 5–6
			// month, 8–9 day, 11–12 hour, 14–15 minute, 17–18 second, 20–22 milliseconds.
			// Separators are not checked; for example, month characters '0','7' give 10*0+7 = 7. A
			// field out of range makes the `DateTime` constructor throw
			// `ArgumentOutOfRangeException`.
			if (str != null && str.Length == 24) {
				int year = 1000 * (str[0] - '0') + 100 * (str[1] - '0') + 10 * (str[2] - '0') + (str[3] - '0');
				int month = 10 * (str[5] - '0') + (str[6] - '0');
				int day = 10 * (str[8] - '0') + (str[9] - '0');
				int hour = 10 * (str[11] - '0') + (str[12] - '0');
				int minute = 10 * (str[14] - '0') + (str[15] - '0');
				int second = 10 * (str[17] - '0') + (str[18] - '0');
				int millisecond = 100 * (str[20] - '0') + 10 * (str[21] - '0') + (str[22] - '0');

				return new DateTime(year, month, day, hour, minute, second, millisecond, DateTimeKind.Utc);
			}
			// A null string or one of any other length gives a `DateTime` of zero ticks with
			// `Kind` Unspecified, not an exception. Callers therefore get that value for a
			// malformed date.
			return new DateTime(0);
		}

		//--------------------------------------------------------------------
		// 経過時間取得
		public static TimeSpan GetElapsedTime(DateTime baseDate) {
			// "Now" is read in the same kind as `baseDate`, so the subtraction compares like with
			// like. An Unspecified value goes through `ToLocalTime`, which treats it as UTC before
			// comparing with local now.
			TimeSpan diff;
			if (baseDate.Kind == DateTimeKind.Local) {
				diff = DateTimeManager.GetNowDateTime() - baseDate;
			} else if (baseDate.Kind == DateTimeKind.Utc) {
				diff = DateTimeManager.GetNowDateTimeUtc() - baseDate;
			} else {
				diff = DateTimeManager.GetNowDateTime() - baseDate.ToLocalTime();
			}
			// Keeps only the largest nonzero unit, rounded down. For example, 1 day 5 hours gives
			// 1 day, 3 h 59 m gives 3 h, and 45 s gives 45 s. A `baseDate` equal to now or in the
			// future gives `TimeSpan.Zero`.
			if (diff > TimeSpan.Zero) {
				if (diff.Days > 0) {
					return new TimeSpan(diff.Days, 0, 0, 0);
                }
				if (diff.Hours > 0) {
					return new TimeSpan(0, diff.Hours, 0, 0);
                }
                if (diff.Minutes > 0) {
					return new TimeSpan(0, 0, diff.Minutes, 0);
                }
				return new TimeSpan(0, 0, 0, diff.Seconds);
            }
			return TimeSpan.Zero;
		}

		//--------------------------------------------------------------------
		// 経過日時文字列取得
		public static string GetDateTimeDispString(DateTime baseDate) {
			return GetTimeSpanElapsedTimeString(GetElapsedTime(baseDate));
		}

		//--------------------------------------------------------------------
		// 経過日時文字列取得
		public static string GetTimeSpanElapsedTimeString(TimeSpan diff) {
			// Produces an empty string for a negative span and for any span under one minute,
			// because seconds have no template here. For example, 30 seconds and `TimeSpan.Zero`
			// both give "".
			builder.Length = 0;
			if (!(diff < TimeSpan.Zero)) {
				if (diff.Days > 0) {
					// The day count goes into parser preset slot 0, then the template text from
					// `TextMng` is parsed by the same parser, so the count appears wherever the
					// template uses that slot.
					var textObj = TextMng.GetTextObj("MES_Timeline_Date_DaysAgo");
					parser.SetPresetText(0, diff.Days.ToString());
					builder.Append(parser.ParseText(textObj.GetDispText(0)));
				} else if (diff.Hours > 0) {
					var textObj = TextMng.GetTextObj("MES_Timeline_Date_HoursAgo");
					parser.SetPresetText(0, diff.Hours.ToString());
					builder.Append(parser.ParseText(textObj.GetDispText(0)));
				} else if (diff.Minutes > 0) {
					var textObj = TextMng.GetTextObj("MES_Timeline_Date_MinutesAgo");
					parser.SetPresetText(0, diff.Minutes.ToString());
					builder.Append(parser.ParseText(textObj.GetDispText(0)));
				}
			}

			return builder.ToString();
		}

		//--------------------------------------------------------------------
		// 残り時間取得
		public static TimeSpan GetTimeLeft(DateTime endDate) {
			// Same "now" selection as `GetElapsedTime`, but measured toward `endDate`.
			TimeSpan diff;
			if (endDate.Kind == DateTimeKind.Local) {
				diff = endDate - DateTimeManager.GetNowDateTime();
			} else if (endDate.Kind == DateTimeKind.Utc) {
				diff = endDate - DateTimeManager.GetNowDateTimeUtc();
			} else {
				diff = endDate.ToLocalTime() - DateTimeManager.GetNowDateTime();
			}
			// Keeps up to two adjacent units, rounded down. For example, 2 d 5 h 30 m gives 2 d 5
			// h, 3 h 0 m gives 3 h, and 12 m 40 s gives 12 m. An `endDate` that has passed gives
			// `TimeSpan.Zero`, never a negative span.
			if (diff > TimeSpan.Zero) {
				if (diff.Days > 0) {
					if (diff.Hours > 0) {
						return new TimeSpan(diff.Days, diff.Hours, 0, 0);
					} else {
						return new TimeSpan(diff.Days, 0, 0, 0);
					}
				}
				if (diff.Hours > 0) {
					if (diff.Minutes > 0) {
						return new TimeSpan(0, diff.Hours, diff.Minutes, 0);
					} else {
						return new TimeSpan(0, diff.Hours, 0, 0);
					}
				}
				if (diff.Minutes > 0) {
					return new TimeSpan(0, 0, diff.Minutes, 0);
				}
				return new TimeSpan(0, 0, 0, diff.Seconds);
			}
			return TimeSpan.Zero;
		}

		//--------------------------------------------------------------------
		// 残り時間取得
		public static TimeSpan GetTimeLeft(DateTime? endDate) {
			// A null end date counts as already reached and gives `TimeSpan.Zero`.
			return endDate.HasValue ? GetTimeLeft(endDate.Value) : TimeSpan.Zero;
		}

		//--------------------------------------------------------------------
		// 残り時間文字列取得
		public static string GetTimeLeftString(DateTime endDate) {
			return GetTimeSpanTimeLeftString(GetTimeLeft(endDate));
		}

		//--------------------------------------------------------------------
		// 残り時間文字列取得
		public static string GetTimeSpanTimeLeftString(TimeSpan diff) {
			// Every case writes some text, unlike the elapsed and offer formatters. A negative
			// span shows the seconds template with "0". Spans coming from `GetTimeLeft` are never
			// negative, so a past end date reaches the final branch with `Seconds` 0 instead.
			builder.Length = 0;
			if (diff < TimeSpan.Zero) {
				var textObj = TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_Seconds");
				parser.SetPresetText(0, "0");
				builder.Append(parser.ParseText(textObj.GetDispText(0)));
			} else if (diff.Days > 0) {
				// Two-unit templates use preset slots 0 and 1. For example, 2 d 5 h sets slot 0 to
				// "2" and slot 1 to "5".
				if (diff.Hours > 0) {
					var textObj = TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_DaysHours");
					parser.SetPresetText(0, diff.Days.ToString());
					parser.SetPresetText(1, diff.Hours.ToString());
					builder.Append(parser.ParseText(textObj.GetDispText(0)));
				} else {
					var textObj = TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_Days");
					parser.SetPresetText(0, diff.Days.ToString());
					builder.Append(parser.ParseText(textObj.GetDispText(0)));
				}
			} else if (diff.Hours > 0) {
				if (diff.Minutes > 0) {
					var textObj = TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_HoursMinutes");
					parser.SetPresetText(0, diff.Hours.ToString());
					parser.SetPresetText(1, diff.Minutes.ToString());
					builder.Append(parser.ParseText(textObj.GetDispText(0)));
				} else {
					var textObj = TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_Hours");
					parser.SetPresetText(0, diff.Hours.ToString());
					builder.Append(parser.ParseText(textObj.GetDispText(0)));
				}
			} else if (diff.Minutes > 0) {
				var textObj = TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_Minutes");
				parser.SetPresetText(0, diff.Minutes.ToString());
				builder.Append(parser.ParseText(textObj.GetDispText(0)));
			} else {
				var textObj = TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_Seconds");
				parser.SetPresetText(0, diff.Seconds.ToString());
				builder.Append(parser.ParseText(textObj.GetDispText(0)));
			}

			return builder.ToString();
		}

		//--------------------------------------------------------------------
		// オファー期限文字列取得
		public static string GetOfferDurationString(DateTime offeredDate) {
			// An offer lasts seven days from `offeredDate`. For example, one made 2 d 3 h ago has
			// 4 d 21 h left, and the days template shows 4.
			return GetTimeSpanOfferDurationString(GetTimeLeft(offeredDate.AddDays(7)));
		}

		//--------------------------------------------------------------------
		// バトル精霊交換所期限文字列取得
		public static string GetBattleCoinExchgDurationString(DateTime? endDate) {
			return GetTimeSpanOfferDurationString(GetTimeLeft(endDate));
		}

		//--------------------------------------------------------------------
		// オファー期限文字列取得
		public static string GetTimeSpanOfferDurationString(TimeSpan diff) {
			// A negative span gives empty text. Otherwise the largest of days or hours is shown,
			// and anything under an hour uses the minutes template, including 0 minutes. A
			// deadline that has passed therefore shows the minutes text with "0", because
			// `GetTimeLeft` returns Zero for it.
			builder.Length = 0;
			if (!(diff < TimeSpan.Zero)) {
				if (diff.Days > 0) {
					var textObj = TextMng.GetTextObj("MES_Shop_Item_Duration_DaysLeft");
					parser.SetPresetText(0, diff.Days.ToString());
					builder.Append(parser.ParseText(textObj.GetDispText(0)));
				} else if (diff.Hours > 0) {
					var textObj = TextMng.GetTextObj("MES_Shop_Item_Duration_HoursLeft");
					parser.SetPresetText(0, diff.Hours.ToString());
					builder.Append(parser.ParseText(textObj.GetDispText(0)));
				} else {
					var textObj = TextMng.GetTextObj("MES_Shop_Item_Duration_MinutesLeft");
					parser.SetPresetText(0, diff.Minutes.ToString());
					builder.Append(parser.ParseText(textObj.GetDispText(0)));
				}
			}

			return builder.ToString();
		}

		//--------------------------------------------------------------------
		public static string GetDateTimeQuestClearDateTimeString(DateTime dateTime) {
			// Converts to local time and keeps only the date part, with no time of day.
			return dateTime.ToLocalTime().ToString("yyyy/MM/dd");
		}

		//--------------------------------------------------------------------
		// 縮小文字列取得
		public static string GetSizeReducedString(string orgStr, float strLength, float limitLength) {
			// Wraps the text in a size tag when `strLength` is over the limit; a negative limit
			// turns the check off. The ratio is a percentage written with `InvariantCulture`:
			// `strLength` 250 and limit 200 give "<size=80,100>text</size>", and 300 with 200
			// gives 66.66667. A null or empty string gives `string.Empty`, and text within the
			// limit comes back unchanged.
			if (string.IsNullOrEmpty(orgStr)) {
				return string.Empty;
			} else if ((strLength > limitLength) && (limitLength >= 0)) {
				var reduceRatio = limitLength * 100 / strLength;
				builder.Length = 0;
				builder.Append("<size=");
				builder.Append(reduceRatio.ToString(System.Globalization.CultureInfo.InvariantCulture));
				builder.Append(",100>");
				builder.Append(orgStr);
				builder.Append("</size>");

				return builder.ToString();
			}

			return orgStr;
		}

		//--------------------------------------------------------------------
		// 縮小文字列取得
		public static string GetSizeReducedString(string orgStr, Vector2 strSize, Vector2 limitSize) {
			if (string.IsNullOrEmpty(orgStr)) {
				return string.Empty;
			} else if (((strSize.x > limitSize.x) && (limitSize.x >= 0)) || 
                        ((strSize.y > limitSize.y) && (limitSize.y >= 0))) {
				float rateX = 100;
				float rateY = 100;
				if ((strSize.x > limitSize.x) && (limitSize.x >= 0)) {
					rateX = limitSize.x * 100 / strSize.x;
				}
				if ((strSize.y > limitSize.y) && (limitSize.y >= 0)) {
					rateY = limitSize.y * 100 / strSize.y;
				}
				builder.Length = 0;
				builder.Append("<size=");
				builder.Append(rateX);
				builder.Append(",");
				builder.Append(rateY);
				builder.Append(">");
				builder.Append(orgStr);
				builder.Append("</size>");

				return builder.ToString();
			}
			return orgStr;
		}

		//--------------------------------------------------------------------
		// 縮小文字度取得
		public static Vector2 GetSizeReduceRatio(string orgStr, float strLength, float limitLength) {
			if (string.IsNullOrEmpty(orgStr)) {
				return Vector2.one;
			} else if ((strLength > limitLength) && (limitLength >= 0)) {
				// Returns a fraction, not a percentage, and scales only x. For example, 250
				// against 200 gives (0.8, 1). Empty text or text within the limit gives (1, 1).
				return new Vector2(limitLength / strLength, 1f);
			}
			return Vector2.one;
		}

		//--------------------------------------------------------------------
		// イベント文字列取得
		public static string GetEventDispString(TimelineData tl) {
			// Works in two phases. First a template key "MES_Timeline_Event_" + event type, plus
			// an optional suffix, is chosen and parsed into `builder`. Then each parameter's
			// "{ParamType}" placeholder in that text is replaced with the text from
			// `GetTimelineParamText`.
			builder.Length = 0;
			switch (tl.EventType) {
			case TimelineEventType.AllyStatus:
			case TimelineEventType.EnemyStatus:
			case TimelineEventType.OpponentStatus:
			case TimelineEventType.BonusStatus:
				// Status events pick their key from the status name and parameter. A cover status
				// whose parameter is below 100 gets "_Uncertain" appended to the key. Another
				// status with a parameter gets "_" + parameter; with no parameter the key ends at
				// the status name. `Enum.Parse` and `Int32.Parse` throw when the values don't
				// parse.
				TimelineParam statusParam = tl.SearchParam(TimelineParamType.StatusName);
				TimelineParam parameParam = tl.SearchParam(TimelineParamType.StatusParameter);
				if (statusParam != null) {
					var statusEffect = (StatusEffect)Enum.Parse(typeof(StatusEffect), statusParam.Value, true);
					if (statusEffect.IsCover() && (parameParam != null)) {
						if (Int32.Parse(parameParam.Value) < 100) {	// 不完全なガード
							// The key uses the raw `statusParam.Value` text, not the enum's
							// canonical name, so it must match the case of the text table entry.
							var textObj3 = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString() + "_" + statusParam.Value + "_Uncertain");
							builder.Append(parser.ParseText(textObj3.GetDispText(0)));
						} else {
							var textObj2 = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString() + "_" + statusParam.Value);
							builder.Append(parser.ParseText(textObj2.GetDispText(0)));
						}
					} else if (parameParam != null) {
						var textObj4 = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString() + "_" + statusParam.Value + "_" + parameParam.Value);
						builder.Append(parser.ParseText(textObj4.GetDispText(0)));
					} else {
						var textObj5 = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString() + "_" + statusParam.Value);
						builder.Append(parser.ParseText(textObj5.GetDispText(0)));
					}
				} else {
					var textObj = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString());
					builder.Append((parser.ParseText(textObj.GetDispText(0))));
				}
				break;
			case TimelineEventType.AllyHaste:
			case TimelineEventType.EnemyHaste:
			case TimelineEventType.AllyHasteFull:
			case TimelineEventType.EnemyHasteFull:
			case TimelineEventType.AllyHasteEvade:
			case TimelineEventType.EnemyHasteEvade:
			case TimelineEventType.AllyDelay:
			case TimelineEventType.EnemyDelay:
			case TimelineEventType.AllyDelayFull:
			case TimelineEventType.EnemyDelayFull:
			case TimelineEventType.AllyDelayEvade:
			case TimelineEventType.EnemyDelayEvade:
			case TimelineEventType.OpponentHaste:
			case TimelineEventType.OpponentHasteFull:
			case TimelineEventType.OpponentHasteEvade:
			case TimelineEventType.OpponentDelay:
			case TimelineEventType.OpponentDelayFull:
			case TimelineEventType.OpponentDelayEvade:
				// Haste and delay events use the "_Unspecified" template when the `SkillName`
				// parameter is missing or has an empty value.
				TimelineParam actionParam = tl.SearchParam(TimelineParamType.SkillName);
				string actionValue = null;
				if (actionParam != null) {
					actionValue = actionParam.Value;
				}
				if (string.IsNullOrEmpty(actionValue)) {
					var textObj2 = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString() + "_Unspecified");
					builder.Append(parser.ParseText(textObj2.GetDispText(0)));
				} else {
					var textObj = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString());
					builder.Append(parser.ParseText(textObj.GetDispText(0)));
				}
				break;
			case TimelineEventType.AllyDecStatusDuration:
			case TimelineEventType.EnemyDecStatusDuration:
			case TimelineEventType.AllyIncStatusDuration:
			case TimelineEventType.EnemyIncStatusDuration:
			case TimelineEventType.OpponentDecStatusDuration:
			case TimelineEventType.OpponentIncStatusDuration:
				// Duration changes follow the same rule as haste and delay, keyed on the
				// `StatusName` parameter.
				TimelineParam itemParam = tl.SearchParam(TimelineParamType.StatusName);
				string itemValue = null;
				if (itemParam != null) {
					itemValue = itemParam.Value;
				}
				if (string.IsNullOrEmpty(itemValue)) {
					var textObj2 = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString() + "_Unspecified");
					builder.Append(parser.ParseText(textObj2.GetDispText(0)));
				} else {
					var textObj = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString());
					builder.Append(parser.ParseText(textObj.GetDispText(0)));
				}
				break;
			case TimelineEventType.BuyItem:
			case TimelineEventType.BuyItemPrice:
			case TimelineEventType.SellItem:
			case TimelineEventType.OfferItem:
			case TimelineEventType.OfferItemPrice:
			case TimelineEventType.ClaimItem:
			case TimelineEventType.RepurchaseItem:
			case TimelineEventType.ItemPurchased:
			case TimelineEventType.ItemPurchasedPrice:
			case TimelineEventType.AlchemyItem:
			case TimelineEventType.StartAlchemyItem:
			case TimelineEventType.StartBattle:
			case TimelineEventType.GetItem:
				// A missing `Num` counts as 1. A count above 1 selects the "_Multi" template.
				// `Int32.Parse` accepts only integer text, so "2.0" throws here.
				TimelineParam numParam = tl.SearchParam(TimelineParamType.Num);
				int num = 1;
				if (numParam != null) {
					num = Int32.Parse(numParam.Value);
				}
				if (num > 1) {
					var textObj2 = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString() + "_Multi");
					builder.Append(parser.ParseText(textObj2.GetDispText(0)));
				} else {
					var textObj = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString());
					builder.Append(parser.ParseText(textObj.GetDispText(0)));
				}
				break;
			default:
				{
					var textObj = TextMng.GetTextObj("MES_Timeline_Event_" + tl.EventType.ToString());
					builder.Append(parser.ParseText(textObj.GetDispText(0)));
				}
				break;
			}

			// `Params` are handled in order, and `Replace` swaps every occurrence at once. If two
			// parameters map to the same placeholder, only the first one's text appears, because
			// the placeholder is gone by the time the second is handled.
			if (tl.Params != null) {
				foreach (var param in tl.Params) {
					var paramType = param.ParamType;
					TimelineParam subParam = null;

					if (param.ParamType == TimelineParamType.ActorId) {
						// An actor ID is shown as an enemy name if `EnemyData` accepts it.
						// Otherwise it is shown as the opponent when the event's actor is the
						// opponent, and as the player when not. `subParam` carries only that
						// chosen type, with an empty value, so `GetTimelineParamText` knows how to
						// resolve the ID.
						paramType = EnemyData.IsValidID(param.Value) ? TimelineParamType.EnemyName : (tl.EventType.IsActorOpponent() ? TimelineParamType.OpponentName : TimelineParamType.PlayerName);
						subParam = new TimelineParam(paramType, string.Empty);
					} else if (param.ParamType == TimelineParamType.TargetId) {
						// A target is the reverse of the actor: a non-enemy target of an
						// opponent's action is the player, and otherwise the opponent.
						paramType = EnemyData.IsValidID(param.Value) ? TimelineParamType.EnemyName : (tl.EventType.IsActorOpponent() ? TimelineParamType.PlayerName : TimelineParamType.OpponentName);
						subParam = new TimelineParam(paramType, string.Empty);
					} else if (param.ParamType == TimelineParamType.ItemName || param.ParamType == TimelineParamType.EnemyName) {
						// Item and enemy names take `Num` as their subparameter so the plural form
						// can be chosen. The experience events are excluded, so their names always
						// use the singular form.
						if (tl.EventType != TimelineEventType.GetExp && tl.EventType != TimelineEventType.EnemyCollectExp && tl.EventType != TimelineEventType.EnemyCollectAddExp && tl.EventType != TimelineEventType.AllyCollectExp && tl.EventType != TimelineEventType.AllyCollectAddExp) {
							subParam = tl.SearchParam(TimelineParamType.Num);
						}
					} else if (param.ParamType == TimelineParamType.StatusName) {
						subParam = tl.SearchParam(TimelineParamType.StatusParameter);
					}
					// `paramType` may differ from `param.ParamType` after the ID remapping above,
					// so the placeholder follows the remapped type, while the text still comes
					// from the original ID parameter.
					builder.Replace("{" + paramType + "}", GetTimelineParamText(param, subParam));
				}
			}

			return builder.ToString();
		}

		//--------------------------------------------------------------------
		// タイムラインパラメータ文字列取得
		public static string GetTimelineParamText(TimelineParam param, TimelineParam subParam = null) {
			// A null parameter and the `None` type give `string.Empty`. So do an item ID that no
			// item table accepts and any type not listed in the switch, by falling through to the
			// final return.
			if (param == null) {
				return string.Empty;
			} else {
				switch (param.ParamType) {
				case TimelineParamType.None:
					return string.Empty;
				case TimelineParamType.TownName:
				case TimelineParamType.DungeonName:
					{
						// Town, dungeon and shop names are looked up directly as "MES_" + the raw
						// value.
						var textObj = TextMng.GetTextObj("MES_" + param.Value);
						return textObj.GetDispText(0);
					}
				case TimelineParamType.ShopName:
					{
						var textObj = TextMng.GetTextObj("MES_" + param.Value);
						return textObj.GetDispText(0);
					}
				case TimelineParamType.ItemName:
					{
						// The four item tables are tried in order, and the first that accepts the
						// ID produces the name. The plural form is used when `subParam` parses to
						// an integer above 1.
						if (EquipmentData.IsValidID(param.Value)) {
							return EquipmentData.GetDispName(param.Value, (subParam != null) && (Int32.Parse(subParam.Value) > 1));
						} else if (ConsumableItemData.IsValidID(param.Value)) {
							return ConsumableItemData.GetDispName(param.Value, (subParam != null) && (Int32.Parse(subParam.Value) > 1));
						} else if (IngredientItemData.IsValidID(param.Value)) {
							return IngredientItemData.GetDispName(param.Value, (subParam != null) && (Int32.Parse(subParam.Value) > 1));
						} else if (AccessoryItemData.IsValidID(param.Value)) {
							return AccessoryItemData.GetDispName(param.Value, (subParam != null) && (Int32.Parse(subParam.Value) > 1));
						}
						break;
					}
				case TimelineParamType.EnemyName:
					return EnemyData.GetDispName(param.Value, (subParam != null) && (Int32.Parse(subParam.Value) > 1));
				case TimelineParamType.PlayerName:
				case TimelineParamType.OpponentName:
					return param.Value;
				case TimelineParamType.SkillName:
					return SkillData.GetDispName(param.Value);
				case TimelineParamType.JobName:
					{
						var textObj = TextMng.GetTextObj("MES_Job_" + param.Value);
						return textObj.GetDispText(0);
					}
				case TimelineParamType.StatusName:
					// With a `StatusParameter` subparameter, the key includes it. The status text
					// is passed through `StatusEffect` first, so any case of the name maps to the
					// enum's own spelling in the key.
					if (subParam != null && subParam.ParamType == TimelineParamType.StatusParameter) {
						var statusEffect = (StatusEffect)Enum.Parse(typeof(StatusEffect), param.Value, true);
						var textObj = TextMng.GetTextObj("MES_Status_" + statusEffect.ToString() + "_" + subParam.Value);
						return textObj.GetDispText(0);
					} else {
						var statusEffect = (StatusEffect)Enum.Parse(typeof(StatusEffect), param.Value, true);
						var textObj = TextMng.GetTextObj("MES_Status_" + statusEffect.ToString());
						return textObj.GetDispText(0);
					}
				case TimelineParamType.FriendshipLevel:
					// The level text is parsed case-insensitively and written back with the enum's
					// own spelling, so the key matches the text table regardless of the server's
					// case.
					var level = (FriendshipLevel)Enum.Parse(typeof(FriendshipLevel), param.Value, true);
					var textObj2 = TextMng.GetTextObj("MES_FriendshipLevel_" + level.ToString());
					return textObj2.GetDispText(0);
				case TimelineParamType.Damage:
				case TimelineParamType.Num:
				case TimelineParamType.Price:
				case TimelineParamType.Life:
					// Parsed as float and then truncated toward zero: "12.7" shows as "12" and
					// "-3.5" as "-3". `float.Parse` reads the value with the current culture.
					return ((int)(float.Parse(param.Value))).ToString();
				case TimelineParamType.String:
					return param.Value;
				case TimelineParamType.ActorId:
				case TimelineParamType.TargetId:
					// With a player or opponent subparameter, the ID is resolved to a player name,
					// and an unknown player gives empty text. With an enemy subparameter it
					// becomes the enemy's singular name. With no subparameter, or any other type,
					// the raw ID is returned.
					if (subParam != null) {
						if (subParam.ParamType == TimelineParamType.PlayerName || subParam.ParamType == TimelineParamType.OpponentName) {
							var player = PlayerMng.GetInstance().SearchPlayerByPlayerID(param.Value, string.Empty, true, false);
							if (player != null) {
								return player.Name;
							}
							return string.Empty;
						} else if (subParam.ParamType == TimelineParamType.EnemyName) {
							return EnemyData.GetDispName(param.Value, false);
						}
					}
					return param.Value;
				}
			}
			return string.Empty;
		}

		//--------------------------------------------------------------------
		// タイムラインパース
		public static void ParseEventToTimeline(TimelineData tl, IDictionary ev, int tlLevel) {
			// Copies the known fields from a server event dictionary into `tl`; a missing or null
			// key leaves that field unchanged. `tlLevel` is 0 for a root and rises by one per
			// level of sub-events. A dictionary nested a third level down is refused with a
			// warning, which leaves its `TimelineData` holding only the inherited `PlayerID`.
			if (tl == null) {
				solritor.Debug.Warning("TimelineDataHelper.ParseEventToTimeline: invalid timeline data");
				return;
			}
			if (ev == null) {
				solritor.Debug.Warning("TimelineDataHelper.ParseEventToTimeline: invalid event data");
				return;
			}
			if (tlLevel < 0 || tlLevel >= 3) {
				solritor.Debug.Warning("TimelineDataHelper.ParseEventToTimeline: invalid timeline level " + tlLevel);
				return;
			}
			if (ev.Contains("key") && (ev["key"] != null)) {
                tl.Key = ev["key"].ToString();
            }
            if (ev.Contains("type") && ev["type"] != null) {
				// An unknown type string makes `Enum.Parse` throw, which stops parsing for the
				// whole tree.
				tl.EventType = (TimelineEventType)Enum.Parse(typeof(TimelineEventType), ev["type"].ToString(), true);
            }
			if (ev.Contains("date") && ev["date"] != null) {
				// A date of the wrong length becomes the zero-tick `DateTime`, as described at
				// `GetDateTimeByNetString`.
				tl.Date = GetDateTimeByNetString(ev["date"].ToString());
            }
			if (ev.Contains("snapshotKey") && ev["snapshotKey"] != null) {
				tl.SnapshotKey = ev["snapshotKey"].ToString();
			}

			if (ev.Contains("parameters") && ev["parameters"] != null) {
				// A "parameters" value that is not an `IList` is ignored. For a list, `ParamNum`
				// is always set to its count, but `Params` is replaced only when the count is
				// above 0.
				IList paramList = ev["parameters"] as IList;
				if (paramList != null) {
					int paramNum = paramList.Count;
					tl.ParamNum = paramNum;
					if (paramNum > 0) {
						TimelineParam[] newParams = new TimelineParam[paramNum];
						solritor.Debug.Assert(newParams != null);
						tl.Params = newParams;
						for (int i = 0; i < paramNum; i++) {
							var paramData = paramList[i] as IDictionary;
							var param = new TimelineParam();
							solritor.Debug.Assert(param != null);
							tl.Params[i] = param;
							if (paramData.Contains("type") && paramData["type"] != null) {
								param.ParamType = (TimelineParamType)Enum.Parse(typeof(TimelineParamType), paramData["type"].ToString(), true);
							}
							if (paramData.Contains("value") && paramData["value"] != null) {
								// The raw object is stored as given, so a number from the server
								// stays a number in `ValueObject`.
								param.ValueObject = paramData["value"];
							}
						}
					}
				}
			}
			if (ev.Contains("subEvents") && ev["subEvents"] != null) {
				IList subEvList = ev["subEvents"] as IList;
				if (subEvList != null && tlLevel >= 0 && tlLevel < 3) {
					int subEvNum = subEvList.Count;
					tl.SubEventNum = subEvNum;
					if (subEvNum > 0) {
						TimelineData[] newSubEvents = new TimelineData[subEvNum];
						solritor.Debug.Assert(newSubEvents != null);
						tl.SubEvents = newSubEvents;
						for (int i = 0; i < subEvNum; i++) {
							TimelineData subEv = new TimelineData();
							solritor.Debug.Assert(subEv != null);
							// The child inherits the owner's `PlayerID` before parsing, since
							// event dictionaries carry no player ID of their own.
							subEv.PlayerID = tl.PlayerID;
							tl.SubEvents[i] = subEv;
							ParseEventToTimeline(subEv, subEvList[i] as IDictionary, tlLevel + 1);
						}
					}
				}
			}
		}

		//--------------------------------------------------------------------
		// タイムラインに反映
		public static void ParseTimelineToEvent(IDictionary ev, TimelineData tl, int tlLevel) {
			if (ev == null) {
				solritor.Debug.Warning("TimelineDataHelper.ParseTimelineToEvent: invalid event data");
				return;
			}
			if (tl == null) {
				solritor.Debug.Warning("TimelineDataHelper.ParseTimelineToEvent: invalid timeline data");
				return;
			}
			if (tlLevel < 0 || tlLevel >= 3) {
				solritor.Debug.Warning("TimelineDataHelper.ParseTimelineToEvent: invalid timeline level " + tlLevel);
				return;
			}
			// Inverse of `ParseEventToTimeline`. Key, type and date are always written, and
			// `snapshotKey` only when it is non-empty. The type is stored as the enum value and
			// read back with `ToString`, so a round trip keeps it. The date round-trips to
			// millisecond precision.
			ev["key"] = tl.Key;
			ev["type"] = tl.EventType; 
			ev["date"] = GetDateTimeNetString(tl.Date); 
			if (!string.IsNullOrEmpty(tl.SnapshotKey)) {
				ev["snapshotKey"] = tl.SnapshotKey;
			}

            // The loop runs by `ParamNum`, so `Params` must hold at least that many entries.
            if (tl.ParamNum > 0) {
                IList paramList = new List<IDictionary>();
                ev["parameters"] = paramList;

                for (int i = 0; i < tl.ParamNum; i++) {
                    IDictionary paramData = new Dictionary<string, object>();
                    paramList.Add(paramData);
                    paramData["type"] = tl.Params[i].ParamType;
					paramData["value"] = tl.Params[i].ValueObject;
                }
            }
			
			solritor.Debug.Assert(tlLevel >= 0);
			solritor.Debug.Assert(tlLevel < 3);
			// Sub-events are written while `tlLevel` stays below 3, matching the nesting depth the
			// parser accepts.
			if (tl.SubEventNum > 0) {
				IList subEvList = new List<IDictionary>();
				ev["subEvents"] = subEvList;
				for (int i = 0; i < tl.SubEventNum; i++) {
					IDictionary subEv = new Dictionary<string, object>();
					subEvList.Add(subEv);
					ParseTimelineToEvent(subEv, tl.SubEvents[i], tlLevel + 1);
				}
			}
		}

		//--------------------------------------------------------------------
		// 受信タイムラインに反映
		public static void AddTimelineToReceiveTimelines(TimelineData tl, bool isOverwrite = false) {
			var timelines = TimelineMng.GetInstance().ReceiveTimelines;
			// `isOverwrite` is passed through unchanged to the container's `AddTimeline`.
			timelines.AddTimeline(tl, isOverwrite);
		}

		//--------------------------------------------------------------------
		// 受信タイムラインに反映
		public static void AddTimelineToReceiveTimelines(IDictionary ev, bool isOverwrite = false) {
			var tl = new TimelineData();
			solritor.Debug.Assert(tl != null);
			// Events built here belong to the local player, and their sub-events inherit that ID
			// in `ParseEventToTimeline`.
			tl.PlayerID = GameSave.PlayerID;
			ParseEventToTimeline(tl, ev, 0);

			AddTimelineToReceiveTimelines(tl, isOverwrite);
		}

		//--------------------------------------------------------------------
		// 受信タイムラインリストに反映
		public static void AddTimelinesToReceiveTimelines(List<TimelineData> timelines, bool isOverwrite = false) {
			foreach (var tl in timelines) {
				AddTimelineToReceiveTimelines(tl, isOverwrite);
			}
		}

		//--------------------------------------------------------------------
		// 受信タイムラインリストに反映
		public static void AddTimelinesToReceiveTimelines(IList evList, bool isOverwrite = false) {
			// Each element is cast to `IDictionary` by the `foreach`, so a non-dictionary element
			// throws `InvalidCastException`.
			foreach (IDictionary ev in evList) {
				AddTimelineToReceiveTimelines(ev, isOverwrite);
			}
		}

		//--------------------------------------------------------------------
		// タイムライン情報の取得完了
		public static void CompleteReceiveTimelines(bool full = false) {
			// Call this after the timelines are stored. It collects owner and participant IDs that
			// have no player data and snapshot keys not yet known, then requests them. With `full`
			// set, snapshots are requested as well as avatars.
			var snapshotKeys = new HashSet<string>();
			var ownerIDs = new List<string>();
			var timelines = TimelineMng.GetInstance().ReceiveTimelines;

			GetIncompleteSnapshotKeyList(timelines.GetTimelineList(), snapshotKeys, ownerIDs);

			// プレイヤー追加
			RegisterAndRequestPlayers(snapshotKeys, full);
			RegisterAndRequestPlayers(ownerIDs, full);
		}

		//--------------------------------------------------------------------
		// タイムライン情報の取得完了
		public static void CompleteReceiveTimelines(TimelineContainer timelines, bool full = false) {
			var snapshotKeys = new HashSet<string>();
			var ownerIDs = new List<string>();

			GetIncompleteSnapshotKeyList(timelines.GetTimelineList(), snapshotKeys, ownerIDs);

			// プレイヤー追加
			RegisterAndRequestPlayers(snapshotKeys, full);
			RegisterAndRequestPlayers(ownerIDs, full);
		}

		//--------------------------------------------------------------------
		// タイムライン情報の取得完了
		public static void CompleteReceiveTimelines(TimelineData timelines, bool full = false) {
			var snapshotKeys = new HashSet<string>();
			var ownerIDs = new List<string>();

			// Wraps the single timeline in a list so the same collection path can be used.
			GetIncompleteSnapshotKeyList(new List<TimelineData> { timelines }, snapshotKeys, ownerIDs);

			// プレイヤー追加
			RegisterAndRequestPlayers(snapshotKeys, full);
			RegisterAndRequestPlayers(ownerIDs, full);
		}

		//--------------------------------------------------------------------
		// タイムライン情報の取得完了
		public static void CompleteTimelinesForFollow(TimelineContainer timelines, bool full = false) {
			var snapshotKeys = new HashSet<string>();
			var ownerIDs = new List<string>();

			GetIncompleteSnapshotKeyList(timelines.GetTimelineList(), snapshotKeys, ownerIDs);

			// プレイヤー追加
			RegisterAndRequestPlayers(snapshotKeys, full);
			RegisterAndRequestPlayers(ownerIDs, full);
		}

		//--------------------------------------------------------------------
		// スナップショットからプレイヤー追加
		private static IEnumerator AddPlayerCoroutine(IDictionary<string, object> snapshotDic, string playerID) {
			// Spreads the work over frames by yielding null between steps. It reuses an existing
			// timeline player that matches both the ID and the snapshot key, or creates one. It
			// then fills it from the snapshot and marks the snapshot as received. `snapshotDic`
			// must contain "key".
			var newSnapshotKey = snapshotDic["key"].ToString();
			var player = PlayerMng.GetInstance().TimelinePlayers.SearchPlayerByPlayerID(playerID, newSnapshotKey, false, false);
			yield return null;

			if (player == null) {
				player = new PlayerData();
			}
			yield return null;

			PlayerDataHelper.ParseToPlayer(snapshotDic, player);
			yield return null;

			player.SnapshotKey = newSnapshotKey;
			player.SnapshotReceived = true;
			PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player);
			yield return null;
		}

		//--------------------------------------------------------------------
		// プレイヤー登録＆取得要求
		public static void RegisterAndRequestPlayers(HashSet<string> snapshotKeys, bool full = false) {
		}

		//--------------------------------------------------------------------
		// プレイヤー登録＆取得要求
		public static void RegisterAndRequestPlayers(List<string> playerIDs, bool full = false) {
			// Avatars are always requested; snapshots only when `full` is true.
			RegisterAndRequestAvatars(playerIDs);
			if (full) {
				RegisterAndRequestSnapshots(playerIDs);
			}
		}

		//--------------------------------------------------------------------
		// べストフレンド向けプレイヤー登録＆取得要求
		public static void RegisterAndRequestPlayersForBestFriend(List<string> playerIDs) {
			// Asks only for snapshots, without avatars.
			RegisterAndRequestSnapshots(playerIDs);
		}

		//--------------------------------------------------------------------
		// 出品向けプレイヤー登録＆取得要求
		public static void RegisterAndRequestPlayersForSeller(List<string> playerIDs) {
			// Asks for both avatars and snapshots.
			RegisterAndRequestAvatars(playerIDs);
			RegisterAndRequestSnapshots(playerIDs);
		}

		//--------------------------------------------------------------------
		// アバター要求
		private static void RegisterAndRequestAvatars(List<string> playerIDs) {
			// Drops IDs repeated in the input and IDs that the (false, true) player search already
			// finds. The rest go out in requests of up to `MaxPlayerIDsPerRequest`. Each ID gets
			// an empty `PlayerData` in `TimelinePlayers` before the request is sent, so the
			// callback has an entry to fill.
			if (playerIDs != null && playerIDs.Count > 0) {
				// テンポラリプレイヤー追加
				var newIDs = new List<string>();
				foreach (var newID in playerIDs) {
					// リスト内で重複を除外
					if (newIDs.Contains(newID)) {
						continue;
					}
					// テンポラリプレイヤーに登録されているか検索
					if (PlayerMng.GetInstance().SearchPlayerByPlayerID(newID, string.Empty, false, true) != null) {
						continue;
					}
					newIDs.Add(newID);
				}

				for (int i = 0; i < newIDs.Count; i += MaxPlayerIDsPerRequest) {
					var count = Mathf.Min(MaxPlayerIDsPerRequest, newIDs.Count - i);
					var ids = newIDs.GetRange(i, count);
					for (var j = 0; j < ids.Count; j++) {
						// プレイヤー情報登録済か検索
						if (PlayerMng.GetInstance().TimelinePlayers.ContainsPlayer(ids[j])) {
							continue;
						}
						// プレイヤー情報登録
						var player = new PlayerData();
						solritor.Debug.Assert(player != null);
						player.PlayerID = ids[j];
						PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player);
					}
					NetRequest req = NetRequestFactory.BuildGetAvatarsRequest(ids);
					// Runs when the response arrives. "avatars" maps player ID to face data. Only
					// IDs still present in `TimelinePlayers` at that time get `FaceData` filled
					// and `FaceDataReceived` set.
					req.Callback += response => {
						IDictionary avatars = response["avatars"] as IDictionary;
						foreach (string id in avatars.Keys) {
							var player = PlayerMng.GetInstance().TimelinePlayers.SearchPlayerByPlayerID(id, string.Empty);
							if (player != null) {
								PlayerDataHelper.ParseFace(player.FaceData, avatars[id] as IDictionary);
								player.FaceDataReceived = true;
							}
						}
					};
					NetServiceLocator.GetService().SendRequest(req);
				}
			}
		}

		//--------------------------------------------------------------------
		// スナップショット要求
		private static void RegisterAndRequestSnapshots(List<string> playerIDs) {
			if (playerIDs != null && playerIDs.Count > 0) {
				// タイムラインプレイヤー追加
				var newIDs = new List<string>();
				foreach (var newID in playerIDs) {
					// リスト内で重複を除外
					if (newIDs.Contains(newID)) {
						continue;
					}
					// タイムラインプレイヤーに登録されているか検索
					if (PlayerMng.GetInstance().SearchPlayerByPlayerID(newID, string.Empty, true, false) != null) {
						continue;
					}
					newIDs.Add(newID);
				}

				for (int i = 0; i < newIDs.Count; i += MaxPlayerIDsPerRequest) {
					var count = Mathf.Min(MaxPlayerIDsPerRequest, newIDs.Count - i);
					var ids = newIDs.GetRange(i, count);
					NetRequest req;
					List<string> keys = null;
					// `keys` is null, so snapshots are requested by player ID only.
					req = NetRequestFactory.BuildGetSnapshotsRequest(keys, ids);
					// "snapshots" maps each player ID to a list of snapshot dictionaries. Each
					// (player ID, snapshot key) pair not already found becomes a new `PlayerData`
					// parsed from that snapshot. A player can therefore end up with one entry per
					// snapshot key.
					req.Callback += response => {
						IDictionary snapshots = response["snapshots"] as IDictionary;
						foreach (string playerID in snapshots.Keys) {
							var snapshotList = snapshots[playerID] as List<object>;
							foreach (var snapshot in snapshotList) {	
								var snapshotDic = snapshot as IDictionary<string, object>;
								var snapshotKey = snapshotDic["key"].ToString();
								// プレイヤー情報が既に存在していたら追加しない
								if (PlayerMng.GetInstance().SearchPlayerByPlayerID(playerID, snapshotKey, false, false) != null) {
									continue;
								}
								// プレイヤー情報登録
								var player = new PlayerData();
								PlayerDataHelper.ParseToPlayer(snapshotDic, player);
								player.SnapshotKey = snapshotKey;
								player.SnapshotReceived = true;
								PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player);
							}
						}
					};
					NetServiceLocator.GetService().SendRequest(req);
				}
			}
		}

		//--------------------------------------------------------------------
		// タイムライン結果をパース
		public static void ParseTimeline(IDictionary<string, object> data, int start, int num) {
			// Parses one page of the received timeline into `TimelineMng`'s container. `num` is
			// not read.
			var timelines = TimelineMng.GetInstance().ReceiveTimelines;
		
			// 0だったら全部削除
			if (start <= 0) {
				// A `start` of 0 or less means the first page, so the container is emptied and
				// this page replaces everything. Later pages are added to what is already there.
				timelines.DeleteTimelineAll();
			}

			// `data` must contain "timeline"; the generic indexer throws `KeyNotFoundException`
			// otherwise. A value that is not a list makes the page add nothing and leaves the
			// maximum unchanged.
			IList tls = data["timeline"] as IList;
			if (tls != null) {
				var prevTimelineNum = timelines.GetTimelineNum();

				foreach (IDictionary timelineData in tls) {
					var tl = new TimelineData();
					solritor.Debug.Assert(tl != null);
					{
						tl.PlayerID = GameSave.PlayerID;
					}
					ParseEventToTimeline(tl, timelineData, 0);
					ConnectDummySubEvent(tl);
					timelines.AddTimeline(tl, true);
				}

				var newTimelineNum = timelines.GetTimelineNum();
				// 取得タイムライン数が0か、前回から変化がない場合は残りタイムラインはないとみなす
				if (newTimelineNum <= prevTimelineNum) {
					timelines.SetMaxTimeline(newTimelineNum);
					solritor.Debug.Print("タイムライン取得完了 max:" + newTimelineNum);
				} else {
					timelines.ResetMaxTimeline();
				}
			}
		}

		//--------------------------------------------------------------------
		// フォロー中のタイムラインパース
		public static void ParseTimelineForFollow(TimelineContainer timelines, string playerID, IList evList, int start, int num) {
			// Same paging rules as `ParseTimeline`, but for a container the caller supplies. Each
			// root timeline is owned by the followed `playerID`, not by the local player.
			if (timelines == null) {
				return;
			}
		
			// 0だったら全部削除
			if (start <= 0) {
				timelines.DeleteTimelineAll();
			}

			if (evList != null) {
				var prevTimelineNum = timelines.GetTimelineNum();

				foreach (IDictionary ev in evList) {
					var tl = new TimelineData();
					solritor.Debug.Assert(tl != null);
					{
						tl.PlayerID = playerID;
					}
					ParseEventToTimeline(tl, ev, 0);
					ConnectDummySubEvent(tl);
					timelines.AddTimeline(tl, true);
				}

				var newTimelineNum = timelines.GetTimelineNum();
				// 取得タイムライン数が0か、前回から変化がない場合は残りタイムラインはないとみなす
				if (newTimelineNum <= prevTimelineNum) {
					timelines.SetMaxTimeline(newTimelineNum);
					solritor.Debug.Print("タイムライン取得完了 id:" + playerID + " max:" + newTimelineNum);
				} else {
					timelines.ResetMaxTimeline();
				}
			}
		}

		//--------------------------------------------------------------------
		// サブイベントが無い場合ダミーイベントを作る
		private static void ConnectDummySubEvent(TimelineData tl) {
			// For event types that should have sub-events but arrived with none, attaches one
			// blank `TimelineData`. Code that reads `SubEvents[0]` then always finds an entry. The
			// blank entry has no `PlayerID` or parameters.
			if (tl != null && tl.SubEventNum <= 0 && tl.EventType.HasSubEvents()) {
				var subEvents = new TimelineData[1];
				solritor.Debug.Assert(subEvents != null);
				subEvents[0] = new TimelineData();
				solritor.Debug.Assert(subEvents[0] != null);
				tl.SubEventNum = 1;
				tl.SubEvents = subEvents;

			}
		}

		//--------------------------------------------------------------------
		// 情報がないタイムラインを探します
		private static TimelineData SearchIncompleteTimeline(TimelineData parentTimeline) {
			// Searches from the last index to the first and checks a parent before its sub-events.
			// It returns the first timeline whose (`PlayerID`, `SnapshotKey`) pair is not found in
			// `TimelinePlayers`, or null when every entry in the tree is found.
			if (parentTimeline == null) {
				var timelines = TimelineMng.GetInstance().ReceiveTimelines;
				var num = timelines.GetTimelineNum();
				for (int i = num - 1; i >= 0; i--) {
					var tl = timelines.GetTimeline(i);
					if (PlayerMng.GetInstance().TimelinePlayers.SearchPlayerByPlayerID(tl.PlayerID, tl.SnapshotKey) == null) {
						return tl;
					}
					tl = SearchIncompleteTimeline(tl);
					if (tl != null) {
						return tl;
					}
				}
			} else {
				var num = parentTimeline.SubEventNum;
				for (int i = num - 1; i >= 0; i--) {
					solritor.Debug.Assert(parentTimeline.SubEvents != null);
					var tl = parentTimeline.SubEvents[i];
					if (PlayerMng.GetInstance().TimelinePlayers.SearchPlayerByPlayerID(tl.PlayerID, tl.SnapshotKey) == null) {
						return tl;
					}
					tl = SearchIncompleteTimeline(tl);
					if (tl != null) {
						return tl;
					}
				}
			}

			return null;
		}

		//--------------------------------------------------------------------
		// スナップショットキーが存在しないタイムラインをリストアップ
		private static HashSet<string> GetIncompleteSnapshotKeyList(List<TimelineData> timelineList, HashSet<string> keys, List<string> ids) {
			if (timelineList != null) {
				// `i` holds the count and `j` is the index. The same `keys` set passed in is
				// filled and returned.
				for (int i = timelineList.Count, j = 0; j < i; j++) {
					var tl = timelineList[j];
					SearchIncompleteSnapshotKeys(tl, keys, ids);
				}
			}

			return keys;
		}

		//--------------------------------------------------------------------
		// スナップショットキーが存在しないタイムラインをリストアップ
		private static void SearchIncompleteSnapshotKeys(TimelineData tl, HashSet<string> keys, List<string> ids) {
			// Walks one timeline tree and adds to `ids` the player IDs that either player search
			// misses, and to `keys` the snapshot keys `PlayerMng` does not have.
			if (tl == null) {
				return;
			}
			if (tl.Params != null) {
				for (int i = 0; i < tl.ParamNum; i++) {
					// Only the ID-bearing parameter types are checked, and only for values
					// `PlayerData.IsValidID` accepts. An ID found by one search but not the other
					// is still queued.
					switch (tl.Params[i].ParamType) {
					case TimelineParamType.PlayerId:
					case TimelineParamType.OpponentId:
					case TimelineParamType.EnemyName:
					case TimelineParamType.ActorId:
						var id = tl.Params[i].Value;
						if (PlayerData.IsValidID(id) && !ids.Contains(id)) {
							if (PlayerMng.GetInstance().SearchPlayerByPlayerID(id, string.Empty, true, false) == null ||
								PlayerMng.GetInstance().SearchPlayerByPlayerID(id, string.Empty, false, true) == null) {
								ids.Add(id);
							}
						}
						break;
					}
				}
			}
			// An event with no snapshot key queues its owner's ID and returns at once. Its
			// sub-events are not visited, so IDs and keys below it are never collected.
			if (string.IsNullOrEmpty(tl.SnapshotKey)) {
				var id = tl.PlayerID;
				if (PlayerData.IsValidID(id) && !ids.Contains(id)) {
					if (PlayerMng.GetInstance().SearchPlayerByPlayerID(id, string.Empty, true, false) == null ||
						PlayerMng.GetInstance().SearchPlayerByPlayerID(id, string.Empty, false, true) == null) {
						ids.Add(id);
					}
				}
				return;
			}
			else if (!PlayerMng.GetInstance().HasSnapshotKey(tl.SnapshotKey)) {
				keys.Add(tl.SnapshotKey);
			}
			if (tl.SubEvents != null) {
				// Iterates `SubEvents.Length` rather than `SubEventNum`. A null slot is handled by
				// the null check at the top.
				for (int i = 0; i < tl.SubEvents.Length; i++) {
					var subTl = tl.SubEvents[i];
					SearchIncompleteSnapshotKeys(subTl, keys, ids);
				}
			}
		}

		//--------------------------------------------------------------------
		// バトルの進行からタイムラインパース
		public static void ParseCurrentRecordsAndAddToReceiveTimelines() {
			// Rebuilds the timeline of the dungeon or league run in progress. This happens only
			// when the received timeline with the dungeon's key exists; the rebuild reuses that
			// timeline's key and date and replaces it with overwrite set. Results are included
			// only once the run is finished and won.
			var key = DungeonMng.GetInstance().GetTimelineKey();
			if (!string.IsNullOrEmpty(key)) {
				// 受信タイムラインリストから、元のタイムライン情報を探す
				var origTimeline = TimelineMng.GetInstance().ReceiveTimelines.SearchTimelineByKey(key);
				if (origTimeline != null) {
					var tl = new TimelineData();
					tl.PlayerID = GameSave.PlayerID;
					ParseRecordsToTimeline(tl, DungeonMng.GetInstance().LocalRecorder.Records, DungeonMng.GetInstance().IsBattleLeague(), DungeonMng.GetInstance().GetDungeonData(), DungeonMng.GetInstance().IsFinish() && DungeonMng.GetInstance().IsWin() ? BattleAcquisitionData.Acquisition : null, key, origTimeline.Date);
					TimelineMng.GetInstance().ReceiveTimelines.AddTimeline(tl, true);
				}
			}
		}

		//--------------------------------------------------------------------
		// バトルの進行からタイムラインパース
		public static void ParseRecordsToTimeline(TimelineData timeline, IList records, bool isBattleLeague, IDictionary dungeon, BattleAcquisitionData acquisition, string timelineKey, DateTime timelineDate) {
			// Builds an event dictionary from the records and parses it as a root. Unlike the
			// paging paths, `ConnectDummySubEvent` is not applied here.
			if (timeline == null) {
				return;
			}
			if (records == null || dungeon == null) {
				return;
			}
			IDictionary ev = new Dictionary<string, object>();
			ParseRecordsToEvent(ev, records, isBattleLeague, dungeon, acquisition, timelineKey, timelineDate);
			ParseEventToTimeline(timeline, ev, 0);
		}

		//--------------------------------------------------------------------
		// バトルの進行からタイムラインパース
		public static void ParseRecordsToEvent(IDictionary ev, IList records, bool isBattleLeague, IDictionary dungeon, BattleAcquisitionData acquisition, string timelineKey, DateTime timelineDate) {
			// Returns without touching `ev` when the records, the dungeon or the local player are
			// missing.
			if (ev == null) {
				return;
			}
			if (records == null || dungeon == null) {
				return;
			}
			var player = PlayerMng.GetInstance().MyPlayer;
			if (player == null) {
				return;
			}
			// The root event lists sub-events in this order: party joins, items brought in, then
			// per floor (dungeon) or per battle (league) a progress marker, then a battle-start
			// event whose own sub-events hold the encounters and skill records, and finally the
			// result when `acquisition` is given. Every built event carries `timelineDate`.
			var dungeonId = string.Empty;
			if (dungeon.Contains("id") && dungeon["id"] != null) {
				dungeonId = dungeon["id"].ToString();
			}

			// ルート
			ev.Clear();
			ev.Add("key", timelineKey); //"key"では挑戦する前のタイムラインキーを保持する
			// `ev` was cleared just above, so the `Add` calls cannot collide with earlier keys.
			if (isBattleLeague) {
				ev.Add("type", TimelineEventType.GoToBattleLeague.ToString());
			} else {
				ev.Add("type", TimelineEventType.GoToDungeon.ToString());
			}
			ev.Add("date", GetDateTimeNetString(timelineDate));
			if (!string.IsNullOrEmpty(player.SnapshotKey)) {
				ev.Add("snapshotKey", player.SnapshotKey);	// 挑戦したプレイヤーのスナップショットキー
			}

			IList paramList = new List<object>();
			ev.Add("parameters", paramList);

			var param = new Dictionary<string, object>();
			param.Add("type", TimelineParamType.DungeonName.ToString());
			param.Add("value", dungeonId);
			paramList.Add(param);

			IList rootSubEvList = new List<object>();
			ev.Add("subEvents", rootSubEvList);

			// パーティーメンバーがダンジョンに参加する
			var partyNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
			// One join event per party member, carrying that member's actor ID and name.
			for (int i = 0; i < partyNum; i++) {
				var player2 = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
				var subEv = new Dictionary<string, object>();
				rootSubEvList.Add(subEv);
				if (isBattleLeague) {
					subEv.Add("type", TimelineEventType.PartyMemberJoinBattleLeague.ToString());
				} else {
					subEv.Add("type", TimelineEventType.PartyMemberJoin.ToString());
				}
				subEv.Add("date", GetDateTimeNetString(timelineDate));
				if (!string.IsNullOrEmpty(player2.SnapshotKey)) {
					subEv.Add("snapshotKey", player2.SnapshotKey); // 挑戦したプレイヤーのスナップショットキー
				}


				paramList = new List<object>();
				subEv.Add("parameters", paramList);

				param = new Dictionary<string, object>();
				param.Add("type", TimelineParamType.PlayerId.ToString());
				param.Add("value", player2.GetActorID());
				paramList.Add(param);
				
				param = new Dictionary<string, object>();
				param.Add("type", TimelineParamType.PlayerName.ToString());
				param.Add("value", player2.GetActorName());
				paramList.Add(param);
			}

			// ダンジョンに精霊魔器で使用した精霊を持ち込んだ
			var selectItemList = InventoryData.Inventory.SelectedConsumableItemList;
			// Only IDs that `ConsumableItemData` accepts produce an event.
			foreach (var itemID in selectItemList) {
				if (ConsumableItemData.IsValidID(itemID)) {
					var subEv = new Dictionary<string, object>();
					rootSubEvList.Add(subEv);
					subEv.Add("type", TimelineEventType.UseConsumableItem.ToString());
					subEv.Add("date", GetDateTimeNetString(timelineDate));

					paramList = new List<object>();
					subEv.Add("parameters", paramList);

					param = new Dictionary<string, object>();
					param.Add("type", TimelineParamType.ItemName.ToString());
					param.Add("value", itemID);
					paramList.Add(param);
				}
			}

			var floorCount = 0;
			var battleCount = 0;
			var battleTotalCount = 0;
			// Maps each league opponent ID to the first snapshot key seen for it in any battle.
			// Skill records whose actor is that opponent use it later to get a `snapshotKey`.
			var opponentIDToPlayerSnapshotKeyDictionary = new Dictionary<string, string>();

			// `records` is read as floors, then battles in a floor, then turns in a battle, then
			// skill-record dictionaries in a turn.
			foreach (var floor_ in records) {
				if (!isBattleLeague) {
					var subEv = new Dictionary<string, object>();
					rootSubEvList.Add(subEv);
					subEv.Add("type", TimelineEventType.NextFloor.ToString());
					subEv.Add("date", GetDateTimeNetString(timelineDate));
					paramList = new List<object>();
					subEv.Add("parameters", paramList);

					param = new Dictionary<string, object>();
					param.Add("type", TimelineParamType.Num.ToString());
					param.Add("value", 1 + floorCount); // 0始まりなので1を足す
					paramList.Add(param);
				}
				// `floorCount` is incremented before the battles are read, so `floorCount - 1` is
				// the current floor's index inside the loop. `battleCount` restarts at 0 on each
				// floor, while `battleTotalCount` runs across all floors.
				floorCount++;
				battleCount = 0;

				var floorBattles = floor_ as IList;
				foreach (var battle_ in floorBattles) {
					// Created per battle. It holds the encounter events first and then this
					// battle's skill records, and is attached to the battle-start event.
					var subEvList = new List<object>();

					if (isBattleLeague) {
						var subEv = new Dictionary<string, object>();
						rootSubEvList.Add(subEv);
						subEv.Add("type", TimelineEventType.NextBattle.ToString());
						subEv.Add("date", GetDateTimeNetString(timelineDate));
						paramList = new List<object>();
						subEv.Add("parameters", paramList);

						param = new Dictionary<string, object>();
						param.Add("type", TimelineParamType.Num.ToString());
						param.Add("value", 1 + battleTotalCount); // 0始まりなので1を足す
						paramList.Add(param);
					}

					// 戦闘突入
					if (isBattleLeague) {
						var subEv = new Dictionary<string, object>();
						rootSubEvList.Add(subEv);
						subEv.Add("type", TimelineEventType.StartBattleLeagueBattle.ToString());
						subEv.Add("date", GetDateTimeNetString(timelineDate));

						var firstOppID = string.Empty;
						var firstOppSnapshotKey = string.Empty;
						var firstOppName = string.Empty;
						var oppNum = 0;
						var oppDic = new Dictionary<string, object>();
						if (dungeon.Contains("floorList") && (dungeon["floorList"] != null)) {
							var floorList = dungeon["floorList"] as IList;
							// Opponents come from `dungeon["floorList"][floorCount -
							// 1][battleCount]`. For example, the third battle on the second floor
							// reads `floorList[1][2]`; any missing level leaves zero opponents.
							if (floorList != null && floorList.Count > floorCount - 1) {
								var floor = floorList[floorCount - 1] as IList;
								if (floor != null && floor.Count > battleCount) {
									var opps = floor[battleCount] as IList;
									if (opps != null && opps.Count > 0) {
										foreach (var opp_ in opps) {
											var opp = opp_ as IDictionary;
											if (opp != null && opp.Contains("id") && opp["id"] != null) {
												var oppId = opp["id"].ToString();
												var oppSnapshotKey = string.Empty;
												var oppName = string.Empty;
												if (opp.Contains("snapshotKey") && opp["snapshotKey"] != null) {
													oppSnapshotKey = opp["snapshotKey"].ToString();
												}
												if (opp.Contains("name") && opp["name"] != null) {
													oppName = opp["name"].ToString();
												}
												if (!string.IsNullOrEmpty(oppId)) {
													// `Dictionary.Add` throws `ArgumentException` if the
													// same opponent ID appears twice in one battle.
													oppDic.Add(oppId, opp);
													oppNum++;
													if (string.IsNullOrEmpty(firstOppID)) {
														firstOppID = oppId;
														firstOppSnapshotKey = oppSnapshotKey;
														firstOppName = oppName;
													}
													if (!opponentIDToPlayerSnapshotKeyDictionary.ContainsKey(oppId)) {
														opponentIDToPlayerSnapshotKeyDictionary.Add(oppId, oppSnapshotKey);
													}
												}
											}
										}
									}
								}
							}

						}

						// The battle event takes the first opponent's snapshot key, ID and name,
						// with `Num` counting the opponents that had an ID.
						if (!string.IsNullOrEmpty(firstOppSnapshotKey)) {
							subEv.Add("snapshotKey", firstOppSnapshotKey);
						}

						paramList = new List<object>();
						subEv.Add("parameters", paramList);

						param = new Dictionary<string, object>();
						param.Add("type", TimelineParamType.OpponentId.ToString());
						param.Add("value", firstOppID);
						paramList.Add(param);
						
						param = new Dictionary<string, object>();
						param.Add("type", TimelineParamType.OpponentName.ToString());
						param.Add("value", firstOppName);
						paramList.Add(param);

						param = new Dictionary<string, object>();
						param.Add("type", TimelineParamType.Num.ToString());
						param.Add("value", oppNum);
						paramList.Add(param);

						// The counters move on only after the lookup above, which used the 0-based
						// position of this battle.
						battleCount++;
						battleTotalCount++;

						subEv.Add("subEvents", subEvList);
						// One `MeetOpponent` per opponent ID, in the dictionary's enumeration
						// order.
						foreach (var pair in oppDic) {
							var puid = pair.Key;
							var opp = pair.Value as IDictionary;
							// Each opponent entry is read by index here. A missing "snapshotKey"
							// or "name" reads as an empty string.
							var snapshotKey = Convert.ToString(opp["snapshotKey"]);
							var name = Convert.ToString(opp["name"]);
							subEv = new Dictionary<string, object>();
							subEvList.Add(subEv);
							subEv.Add("type", TimelineEventType.MeetOpponent.ToString());
							subEv.Add("date", GetDateTimeNetString(timelineDate));
							if (!string.IsNullOrEmpty(snapshotKey)) {
								subEv.Add("snapshotKey", snapshotKey);
							}

							paramList = new List<object>();
							subEv.Add("parameters", paramList);
							
							param = new Dictionary<string, object>();
							param.Add("type", TimelineParamType.OpponentId.ToString());
							param.Add("value", puid);
							paramList.Add(param);
							
							param = new Dictionary<string, object>();
							param.Add("type", TimelineParamType.OpponentName.ToString());
							param.Add("value", name);
							paramList.Add(param);
						}
					} else {
						// Dungeon battles read enemies from `dungeon["battles"][floorCount -
						// 1][battleCount]`, with the same index rule as league battles.
						var subEv = new Dictionary<string, object>();
						rootSubEvList.Add(subEv);
						subEv.Add("type", TimelineEventType.StartBattle.ToString());
						subEv.Add("date", GetDateTimeNetString(timelineDate));
						paramList = new List<object>();
						subEv.Add("parameters", paramList);

						var firstEnemyID = string.Empty;
						var enemyNum = 0;
						var enemyDic = new Dictionary<string, int>();
						if (dungeon.Contains("battles") && (dungeon["battles"] != null)) {
							var battles = dungeon["battles"] as IList;
							if (battles != null && battles.Count > floorCount - 1) {
								var battleList = battles[floorCount - 1] as IList;
								if (battleList != null && battleList.Count > battleCount) {
									var enemies = battleList[battleCount] as IList;
									if (enemies != null && enemies.Count > 0) {
										foreach (var eny_ in enemies) {
											var eny = eny_ as IDictionary;
											if (eny != null && eny.Contains("id") && eny["id"] != null) {
												var enyId = eny["id"].ToString();
												if (!string.IsNullOrEmpty(enyId)) {
													// Repeated enemy IDs are counted. For example,
													// enemies [A, A, B] give `enemyNum` 3, first ID A,
													// then `MeetEnemyMulti` for A with 2 and `MeetEnemy`
													// for B with 1.
													if (enemyDic.ContainsKey(enyId)) {
														enemyDic[enyId]++;
													} else {
														enemyDic.Add(enyId, 1);
													}
													enemyNum++;
													if (string.IsNullOrEmpty(firstEnemyID)) {
														firstEnemyID = enyId;
													}
												}
											}
										}
									}
								}
							}
						}

						param = new Dictionary<string, object>();
						param.Add("type", TimelineParamType.EnemyName.ToString());
						param.Add("value", firstEnemyID);
						paramList.Add(param);
						
						param = new Dictionary<string, object>();
						param.Add("type", TimelineParamType.Num.ToString());
						param.Add("value", enemyNum);
						paramList.Add(param);

						battleCount++;
						battleTotalCount++;

						subEv.Add("subEvents", subEvList);
						foreach (var pair in enemyDic) {
							var puid = pair.Key;
							var count = pair.Value;
							subEv = new Dictionary<string, object>();
							subEvList.Add(subEv);
							subEv.Add("type", count > 1 ? TimelineEventType.MeetEnemyMulti.ToString() : TimelineEventType.MeetEnemy.ToString());
							subEv.Add("date", GetDateTimeNetString(timelineDate));
							
							paramList = new List<object>();
							subEv.Add("parameters", paramList);

							param = new Dictionary<string, object>();
							param.Add("type", TimelineParamType.EnemyName.ToString());
							param.Add("value", puid);
							paramList.Add(param);
							
							param = new Dictionary<string, object>();
							param.Add("type", TimelineParamType.Num.ToString());
							param.Add("value", count);
							paramList.Add(param);
						}
					}

					// Each skill record becomes one sub-event. "type" and "date" are copied as
					// given, and the "parameters" dictionary is flattened into a list of {type,
					// value} entries. Other keys are ignored.
					foreach (var turn_ in (battle_ as IList)) {
						foreach (var skill_ in (turn_ as IList)) {
							var subEv = new Dictionary<string, object>();
							subEvList.Add(subEv);

							var record = skill_ as IDictionary<string, object>;
							foreach (var kv in record) {
								string targetPlayerID = null;
								if (kv.Key == "type") {
									subEv.Add("type", kv.Value);
								} else if (kv.Key == "date") {
									subEv.Add("date", kv.Value);
								} else if (kv.Key == "parameters") {
									var paramDic = kv.Value as IDictionary<string, object>;
									if (paramDic != null) {
										paramList = new List<object>();
										subEv.Add("parameters", paramList);
										foreach (var paramKV in paramDic) {
											param = new Dictionary<string, object>();
											param.Add("type", paramKV.Key);
											param.Add("value", paramKV.Value);
											paramList.Add(param);
										}
										// An `ActorId` that `PlayerData` accepts makes the record
										// take a snapshot key from the party member with that ID.
										// Failing that, it takes the key stored for that opponent
										// in `opponentIDToPlayerSnapshotKeyDictionary`.
										if (paramDic.ContainsKey("ActorId")) {
											var playerID = paramDic["ActorId"].ToString();
											if (PlayerData.IsValidID(playerID))	// 敵以外
											{
												targetPlayerID = playerID;
											}
										}
									}
								}
								if (!string.IsNullOrEmpty(targetPlayerID)) {
									var partyPlayer = PlayerMng.GetInstance().PartyPlayers.SearchPlayerByPlayerID(targetPlayerID, string.Empty);
									if (partyPlayer != null && !string.IsNullOrEmpty(partyPlayer.SnapshotKey)) {
										subEv.Add("snapshotKey", partyPlayer.SnapshotKey); // 挑戦したプレイヤーのスナップショットキー
									} else if (opponentIDToPlayerSnapshotKeyDictionary.ContainsKey(targetPlayerID) && !string.IsNullOrEmpty(opponentIDToPlayerSnapshotKeyDictionary[targetPlayerID])) {
										subEv.Add("snapshotKey", opponentIDToPlayerSnapshotKeyDictionary[targetPlayerID]);
									}
								}
							}
						}
					}
				}
			}

			//--------------------------------------------------------------------
			// 結果
			if (acquisition != null) {
				// League results carry the total battle points. Dungeon results carry one
				// `GetItem` per distinct ingredient, then `GetExp`. For example, ingredients [X,
				// X, Y, ""] give X with `Num` 2 and Y with 1; the empty ID is skipped.
				var subEv = new Dictionary<string, object>();
				rootSubEvList.Add(subEv);
				if (isBattleLeague) {
					subEv.Add("type", TimelineEventType.BattleLeagueResult.ToString());
				} else {
					subEv.Add("type", TimelineEventType.DungeonResult.ToString());
				}
				subEv.Add("date", GetDateTimeNetString(timelineDate));

				paramList = new List<object>();
				subEv.Add("parameters", paramList);

				var param2 = new Dictionary<string, object>();
				param2.Add("type", TimelineParamType.DungeonName.ToString());
				param2.Add("value", dungeonId);
				paramList.Add(param2);

				IList resultSubEvList = new List<object>();
				subEv.Add("subEvents", resultSubEvList);

				if (isBattleLeague) {
					var subEv2 = new Dictionary<string, object>();
					resultSubEvList.Add(subEv2);
					subEv2.Add("type", TimelineEventType.GetBattlePoint.ToString());
					subEv2.Add("date", GetDateTimeNetString(timelineDate));
					if (!string.IsNullOrEmpty(player.SnapshotKey)) {
						subEv2.Add("snapshotKey", player.SnapshotKey); // 挑戦したプレイヤーのスナップショットキー
					}

					paramList = new List<object>();
					subEv2.Add("parameters", paramList);

					param2 = new Dictionary<string, object>();
					param2.Add("type", TimelineParamType.Num.ToString());
					param2.Add("value", acquisition.GetTotalBattlePoint());
					paramList.Add(param2);
				} else {
					var ingredientDic = new Dictionary<string, int>();
					foreach (var itemID2 in acquisition.IngredientItems) {
						if (!string.IsNullOrEmpty(itemID2)) {
							if (ingredientDic.ContainsKey(itemID2)) {
								ingredientDic[itemID2] = ingredientDic[itemID2] + 1;
							} else {
								ingredientDic.Add(itemID2, 1);
							}
						}
					}

					foreach (var pair in ingredientDic) {
						var itemID2 = pair.Key;
						var count = pair.Value;
						var subEv2 = new Dictionary<string, object>();
						resultSubEvList.Add(subEv2);
						subEv2.Add("type", TimelineEventType.GetItem.ToString());
						subEv2.Add("date", GetDateTimeNetString(timelineDate));

						paramList = new List<object>();
						subEv2.Add("parameters", paramList);

						param2 = new Dictionary<string, object>();
						param2.Add("type", TimelineParamType.ItemName.ToString());
						param2.Add("value", itemID2);
						paramList.Add(param2);
						param2 = new Dictionary<string, object>();
						param2.Add("type", TimelineParamType.Num.ToString());
						param2.Add("value", count);
						paramList.Add(param2);
					}
					var subEv3 = new Dictionary<string, object>();
					resultSubEvList.Add(subEv3);
					subEv3.Add("type", TimelineEventType.GetExp.ToString());
					subEv3.Add("date", GetDateTimeNetString(timelineDate));
					if (!string.IsNullOrEmpty(player.SnapshotKey)) {
						subEv3.Add("snapshotKey", player.SnapshotKey); // 挑戦したプレイヤーのスナップショットキー
					}

					paramList = new List<object>();
					subEv3.Add("parameters", paramList);

					param2 = new Dictionary<string, object>();
					param2.Add("type", TimelineParamType.Num.ToString());
					param2.Add("value", acquisition.Exp);
					paramList.Add(param2);
				}
			}
		}
	}
}
