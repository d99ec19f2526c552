/*
 * Holds one static accessor per string slot, numbered 375 to 748. Each one first reads its own
 * slot in StringTable.Cache and returns that value if it is not null. Otherwise it calls
 * DecryptString with three arguments: the slot number, a start offset and a length. The entries
 * sit end to end with no gaps or overlaps. Slot 375 starts at 14911, and each later slot starts
 * where the one before it ends, so the 374 entries cover 14911 up to 24548. Accessors do not
 * depend on each other and may be called in any order.
 */
namespace App.Resources
{
internal partial class StringTable
{
	/// <summary>
	/// Slot 375 is the first accessor in this part of the partial class. Its offset 14911 plus its
	/// length 41 gives 14952, which is where slot 376 starts. Any change to this length has to
	/// shift every later offset by the same amount.
	/// </summary>
	public static string GetString375()
	{
		// The null-coalescing operator calls DecryptString only when Cache[375] is null, so any
		// non-null cached value wins. The same number, 375, is used both as the cache slot and as
		// DecryptString's first argument, and that pairing has to stay in step.
		return StringTable.Cache[375] ?? DecryptString(375, 14911, 41);
	}
	/// <summary>
	/// Slot 376 covers 61 units starting at 14952, ending at 15013. That is exactly the start of
	/// slot 377, so the two ranges touch without overlapping.
	/// </summary>
	public static string GetString376()
	{
		return StringTable.Cache[376] ?? DecryptString(376, 14952, 61);
	}
	public static string GetString377()
	{
		return StringTable.Cache[377] ?? DecryptString(377, 15013, 58);
	}
	/// <summary>
	/// Slot 378 runs from 15071 for 18 units, to 15089. Slot 379 then takes just 5 units, from
	/// 15089 to 15094.
	/// </summary>
	public static string GetString378()
	{
		return StringTable.Cache[378] ?? DecryptString(378, 15071, 18);
	}
	public static string GetString379()
	{
		return StringTable.Cache[379] ?? DecryptString(379, 15089, 5);
	}
	/// <summary>
	/// Slot 380 has the largest length in this file, 153. Starting at 15094, it ends at 15247,
	/// which is the offset handed to slot 381.
	/// </summary>
	public static string GetString380()
	{
		return StringTable.Cache[380] ?? DecryptString(380, 15094, 153);
	}
	public static string GetString381()
	{
		return StringTable.Cache[381] ?? DecryptString(381, 15247, 24);
	}
	public static string GetString382()
	{
		return StringTable.Cache[382] ?? DecryptString(382, 15271, 36);
	}
	public static string GetString383()
	{
		return StringTable.Cache[383] ?? DecryptString(383, 15307, 30);
	}
	/// <summary>
	/// Slots 381 to 384 have lengths 24, 36, 30 and 32. They chain from 15247 through 15271, 15307
	/// and 15337 to 15369, where slot 385 begins.
	/// </summary>
	public static string GetString384()
	{
		return StringTable.Cache[384] ?? DecryptString(384, 15337, 32);
	}
	public static string GetString385()
	{
		return StringTable.Cache[385] ?? DecryptString(385, 15369, 51);
	}
	public static string GetString386()
	{
		return StringTable.Cache[386] ?? DecryptString(386, 15420, 52);
	}
	public static string GetString387()
	{
		return StringTable.Cache[387] ?? DecryptString(387, 15472, 19);
	}
	/// <summary>
	/// Slot 388 spans 122 units, from 15491 to 15613. Slot 389 picks up at 15613.
	/// </summary>
	public static string GetString388()
	{
		return StringTable.Cache[388] ?? DecryptString(388, 15491, 122);
	}
	public static string GetString389()
	{
		return StringTable.Cache[389] ?? DecryptString(389, 15613, 36);
	}
	public static string GetString390()
	{
		return StringTable.Cache[390] ?? DecryptString(390, 15649, 58);
	}
	public static string GetString391()
	{
		return StringTable.Cache[391] ?? DecryptString(391, 15707, 59);
	}
	public static string GetString392()
	{
		return StringTable.Cache[392] ?? DecryptString(392, 15766, 18);
	}
	/// <summary>
	/// Slots 393 and 394 are short neighbours. Slot 393 takes 4 units from 15784, and slot 394
	/// takes 2 units from 15788, ending at 15790 where slot 395 starts.
	/// </summary>
	public static string GetString393()
	{
		return StringTable.Cache[393] ?? DecryptString(393, 15784, 4);
	}
	public static string GetString394()
	{
		return StringTable.Cache[394] ?? DecryptString(394, 15788, 2);
	}
	public static string GetString395()
	{
		return StringTable.Cache[395] ?? DecryptString(395, 15790, 29);
	}
	public static string GetString396()
	{
		return StringTable.Cache[396] ?? DecryptString(396, 15819, 74);
	}
	public static string GetString397()
	{
		return StringTable.Cache[397] ?? DecryptString(397, 15893, 10);
	}
	public static string GetString398()
	{
		return StringTable.Cache[398] ?? DecryptString(398, 15903, 5);
	}
	/// <summary>
	/// Slot 399 starts at 15908 with length 85 and ends at 15993, the start of slot 400. Slot 400
	/// adds 25 units to reach 16018.
	/// </summary>
	public static string GetString399()
	{
		return StringTable.Cache[399] ?? DecryptString(399, 15908, 85);
	}
	public static string GetString400()
	{
		return StringTable.Cache[400] ?? DecryptString(400, 15993, 25);
	}
	/// <summary>
	/// Slots 401 and 402 each have length 3, at 16018 and 16021. Together they end at 16024, the
	/// offset of slot 403.
	/// </summary>
	public static string GetString401()
	{
		return StringTable.Cache[401] ?? DecryptString(401, 16018, 3);
	}
	public static string GetString402()
	{
		return StringTable.Cache[402] ?? DecryptString(402, 16021, 3);
	}
	public static string GetString403()
	{
		return StringTable.Cache[403] ?? DecryptString(403, 16024, 23);
	}
	public static string GetString404()
	{
		return StringTable.Cache[404] ?? DecryptString(404, 16047, 79);
	}
	public static string GetString405()
	{
		return StringTable.Cache[405] ?? DecryptString(405, 16126, 25);
	}
	/// <summary>
	/// Slot 406 covers 134 units, from 16151 to 16285. Slots 407 and 408 follow with 68 and 102
	/// units, which brings the running offset to 16455.
	/// </summary>
	public static string GetString406()
	{
		return StringTable.Cache[406] ?? DecryptString(406, 16151, 134);
	}
	public static string GetString407()
	{
		return StringTable.Cache[407] ?? DecryptString(407, 16285, 68);
	}
	public static string GetString408()
	{
		return StringTable.Cache[408] ?? DecryptString(408, 16353, 102);
	}
	public static string GetString409()
	{
		return StringTable.Cache[409] ?? DecryptString(409, 16455, 11);
	}
	public static string GetString410()
	{
		return StringTable.Cache[410] ?? DecryptString(410, 16466, 4);
	}
	public static string GetString411()
	{
		return StringTable.Cache[411] ?? DecryptString(411, 16470, 47);
	}
	public static string GetString412()
	{
		return StringTable.Cache[412] ?? DecryptString(412, 16517, 79);
	}
	/// <summary>
	/// Slot 413 is the second-longest entry, 149 units from 16596 to 16745. The short slot 414 (5
	/// units) begins at 16745.
	/// </summary>
	public static string GetString413()
	{
		return StringTable.Cache[413] ?? DecryptString(413, 16596, 149);
	}
	public static string GetString414()
	{
		return StringTable.Cache[414] ?? DecryptString(414, 16745, 5);
	}
	public static string GetString415()
	{
		return StringTable.Cache[415] ?? DecryptString(415, 16750, 23);
	}
	public static string GetString416()
	{
		return StringTable.Cache[416] ?? DecryptString(416, 16773, 13);
	}
	public static string GetString417()
	{
		return StringTable.Cache[417] ?? DecryptString(417, 16786, 15);
	}
	public static string GetString418()
	{
		return StringTable.Cache[418] ?? DecryptString(418, 16801, 11);
	}
	public static string GetString419()
	{
		return StringTable.Cache[419] ?? DecryptString(419, 16812, 43);
	}
	/// <summary>
	/// Slots 420 to 422 have lengths 5, 3 and 5. They chain 16855 to 16860, 16863 and then 16868.
	/// </summary>
	public static string GetString420()
	{
		return StringTable.Cache[420] ?? DecryptString(420, 16855, 5);
	}
	public static string GetString421()
	{
		return StringTable.Cache[421] ?? DecryptString(421, 16860, 3);
	}
	public static string GetString422()
	{
		return StringTable.Cache[422] ?? DecryptString(422, 16863, 5);
	}
	public static string GetString423()
	{
		return StringTable.Cache[423] ?? DecryptString(423, 16868, 15);
	}
	public static string GetString424()
	{
		return StringTable.Cache[424] ?? DecryptString(424, 16883, 10);
	}
	public static string GetString425()
	{
		return StringTable.Cache[425] ?? DecryptString(425, 16893, 5);
	}
	/// <summary>
	/// Slots 425 to 428 have lengths 5, 7, 8 and 8. They carry the offset from 16893 through 16898,
	/// 16905 and 16913 to 16921.
	/// </summary>
	public static string GetString426()
	{
		return StringTable.Cache[426] ?? DecryptString(426, 16898, 7);
	}
	public static string GetString427()
	{
		return StringTable.Cache[427] ?? DecryptString(427, 16905, 8);
	}
	public static string GetString428()
	{
		return StringTable.Cache[428] ?? DecryptString(428, 16913, 8);
	}
	public static string GetString429()
	{
		return StringTable.Cache[429] ?? DecryptString(429, 16921, 18);
	}
	public static string GetString430()
	{
		return StringTable.Cache[430] ?? DecryptString(430, 16939, 41);
	}
	public static string GetString431()
	{
		return StringTable.Cache[431] ?? DecryptString(431, 16980, 35);
	}
	public static string GetString432()
	{
		return StringTable.Cache[432] ?? DecryptString(432, 17015, 31);
	}
	public static string GetString433()
	{
		return StringTable.Cache[433] ?? DecryptString(433, 17046, 39);
	}
	public static string GetString434()
	{
		return StringTable.Cache[434] ?? DecryptString(434, 17085, 31);
	}
	/// <summary>
	/// Slots 435 and 436 both have length 33, at 17116 and 17149. The pair ends at 17182, where
	/// slot 437 starts.
	/// </summary>
	public static string GetString435()
	{
		return StringTable.Cache[435] ?? DecryptString(435, 17116, 33);
	}
	public static string GetString436()
	{
		return StringTable.Cache[436] ?? DecryptString(436, 17149, 33);
	}
	public static string GetString437()
	{
		return StringTable.Cache[437] ?? DecryptString(437, 17182, 24);
	}
	public static string GetString438()
	{
		return StringTable.Cache[438] ?? DecryptString(438, 17206, 9);
	}
	/// <summary>
	/// Slots 438 and 439 both have length 9, at 17206 and 17215. Slot 440 then starts at 17224.
	/// </summary>
	public static string GetString439()
	{
		return StringTable.Cache[439] ?? DecryptString(439, 17215, 9);
	}
	public static string GetString440()
	{
		return StringTable.Cache[440] ?? DecryptString(440, 17224, 7);
	}
	/// <summary>
	/// Slot 441 covers 105 units, from 17231 to 17336. Slot 442 starts at 17336 with 31 units.
	/// </summary>
	public static string GetString441()
	{
		return StringTable.Cache[441] ?? DecryptString(441, 17231, 105);
	}
	public static string GetString442()
	{
		return StringTable.Cache[442] ?? DecryptString(442, 17336, 31);
	}
	public static string GetString443()
	{
		return StringTable.Cache[443] ?? DecryptString(443, 17367, 17);
	}
	public static string GetString444()
	{
		return StringTable.Cache[444] ?? DecryptString(444, 17384, 38);
	}
	public static string GetString445()
	{
		return StringTable.Cache[445] ?? DecryptString(445, 17422, 22);
	}
	public static string GetString446()
	{
		return StringTable.Cache[446] ?? DecryptString(446, 17444, 16);
	}
	public static string GetString447()
	{
		return StringTable.Cache[447] ?? DecryptString(447, 17460, 28);
	}
	public static string GetString448()
	{
		return StringTable.Cache[448] ?? DecryptString(448, 17488, 11);
	}
	public static string GetString449()
	{
		return StringTable.Cache[449] ?? DecryptString(449, 17499, 4);
	}
	/// <summary>
	/// Slots 449 and 450 are both 4 units long, at 17499 and 17503. Slot 451 picks up at 17507 with
	/// 9 units.
	/// </summary>
	public static string GetString450()
	{
		return StringTable.Cache[450] ?? DecryptString(450, 17503, 4);
	}
	public static string GetString451()
	{
		return StringTable.Cache[451] ?? DecryptString(451, 17507, 9);
	}
	/// <summary>
	/// Slot 452 is 106 units long, starting at 17516 and ending at 17622. Slot 453 continues from
	/// there.
	/// </summary>
	public static string GetString452()
	{
		return StringTable.Cache[452] ?? DecryptString(452, 17516, 106);
	}
	public static string GetString453()
	{
		return StringTable.Cache[453] ?? DecryptString(453, 17622, 29);
	}
	public static string GetString454()
	{
		return StringTable.Cache[454] ?? DecryptString(454, 17651, 7);
	}
	public static string GetString455()
	{
		return StringTable.Cache[455] ?? DecryptString(455, 17658, 10);
	}
	/// <summary>
	/// Slots 456 to 460 each have length 1, at consecutive offsets 17668 through 17672. Slot 461
	/// therefore begins at 17673.
	/// </summary>
	public static string GetString456()
	{
		return StringTable.Cache[456] ?? DecryptString(456, 17668, 1);
	}
	public static string GetString457()
	{
		return StringTable.Cache[457] ?? DecryptString(457, 17669, 1);
	}
	public static string GetString458()
	{
		return StringTable.Cache[458] ?? DecryptString(458, 17670, 1);
	}
	public static string GetString459()
	{
		return StringTable.Cache[459] ?? DecryptString(459, 17671, 1);
	}
	public static string GetString460()
	{
		return StringTable.Cache[460] ?? DecryptString(460, 17672, 1);
	}
	/// <summary>
	/// Slot 461 runs 47 units from 17673 to 17720, which is the first offset after the single-unit
	/// run.
	/// </summary>
	public static string GetString461()
	{
		return StringTable.Cache[461] ?? DecryptString(461, 17673, 47);
	}
	public static string GetString462()
	{
		return StringTable.Cache[462] ?? DecryptString(462, 17720, 35);
	}
	public static string GetString463()
	{
		return StringTable.Cache[463] ?? DecryptString(463, 17755, 18);
	}
	public static string GetString464()
	{
		return StringTable.Cache[464] ?? DecryptString(464, 17773, 44);
	}
	public static string GetString465()
	{
		return StringTable.Cache[465] ?? DecryptString(465, 17817, 5);
	}
	public static string GetString466()
	{
		return StringTable.Cache[466] ?? DecryptString(466, 17822, 29);
	}
	public static string GetString467()
	{
		return StringTable.Cache[467] ?? DecryptString(467, 17851, 6);
	}
	public static string GetString468()
	{
		return StringTable.Cache[468] ?? DecryptString(468, 17857, 4);
	}
	public static string GetString469()
	{
		return StringTable.Cache[469] ?? DecryptString(469, 17861, 7);
	}
	/// <summary>
	/// Slot 470 has length 2, from 17868 to 17870. Slot 471 then takes 27 units, up to 17897.
	/// </summary>
	public static string GetString470()
	{
		return StringTable.Cache[470] ?? DecryptString(470, 17868, 2);
	}
	public static string GetString471()
	{
		return StringTable.Cache[471] ?? DecryptString(471, 17870, 27);
	}
	public static string GetString472()
	{
		return StringTable.Cache[472] ?? DecryptString(472, 17897, 10);
	}
	/// <summary>
	/// Slots 472 and 473 both have length 10, at 17897 and 17907. Slot 474 starts at 17917.
	/// </summary>
	public static string GetString473()
	{
		return StringTable.Cache[473] ?? DecryptString(473, 17907, 10);
	}
	public static string GetString474()
	{
		return StringTable.Cache[474] ?? DecryptString(474, 17917, 22);
	}
	public static string GetString475()
	{
		return StringTable.Cache[475] ?? DecryptString(475, 17939, 4);
	}
	public static string GetString476()
	{
		return StringTable.Cache[476] ?? DecryptString(476, 17943, 12);
	}
	public static string GetString477()
	{
		return StringTable.Cache[477] ?? DecryptString(477, 17955, 9);
	}
	public static string GetString478()
	{
		return StringTable.Cache[478] ?? DecryptString(478, 17964, 7);
	}
	public static string GetString479()
	{
		return StringTable.Cache[479] ?? DecryptString(479, 17971, 8);
	}
	public static string GetString480()
	{
		return StringTable.Cache[480] ?? DecryptString(480, 17979, 24);
	}
	/// <summary>
	/// Slots 481 and 482 are 4 units each, at 18003 and 18007. Slot 483 begins at 18011.
	/// </summary>
	public static string GetString481()
	{
		return StringTable.Cache[481] ?? DecryptString(481, 18003, 4);
	}
	public static string GetString482()
	{
		return StringTable.Cache[482] ?? DecryptString(482, 18007, 4);
	}
	public static string GetString483()
	{
		return StringTable.Cache[483] ?? DecryptString(483, 18011, 31);
	}
	public static string GetString484()
	{
		return StringTable.Cache[484] ?? DecryptString(484, 18042, 12);
	}
	public static string GetString485()
	{
		return StringTable.Cache[485] ?? DecryptString(485, 18054, 67);
	}
	public static string GetString486()
	{
		return StringTable.Cache[486] ?? DecryptString(486, 18121, 40);
	}
	public static string GetString487()
	{
		return StringTable.Cache[487] ?? DecryptString(487, 18161, 37);
	}
	public static string GetString488()
	{
		return StringTable.Cache[488] ?? DecryptString(488, 18198, 9);
	}
	public static string GetString489()
	{
		return StringTable.Cache[489] ?? DecryptString(489, 18207, 55);
	}
	/// <summary>
	/// Slot 490 covers 94 units, from 18262 to 18356. Slot 491 picks up at 18356.
	/// </summary>
	public static string GetString490()
	{
		return StringTable.Cache[490] ?? DecryptString(490, 18262, 94);
	}
	public static string GetString491()
	{
		return StringTable.Cache[491] ?? DecryptString(491, 18356, 28);
	}
	public static string GetString492()
	{
		return StringTable.Cache[492] ?? DecryptString(492, 18384, 29);
	}
	/// <summary>
	/// Slot 493 matches slot 406 in length, 134 units, from 18413 to 18547. Slot 494 starts at
	/// 18547.
	/// </summary>
	public static string GetString493()
	{
		return StringTable.Cache[493] ?? DecryptString(493, 18413, 134);
	}
	public static string GetString494()
	{
		return StringTable.Cache[494] ?? DecryptString(494, 18547, 40);
	}
	/// <summary>
	/// Slot 495 is 105 units long, from 18587 to 18692, the same length as slot 441.
	/// </summary>
	public static string GetString495()
	{
		return StringTable.Cache[495] ?? DecryptString(495, 18587, 105);
	}
	public static string GetString496()
	{
		return StringTable.Cache[496] ?? DecryptString(496, 18692, 40);
	}
	public static string GetString497()
	{
		return StringTable.Cache[497] ?? DecryptString(497, 18732, 28);
	}
	public static string GetString498()
	{
		return StringTable.Cache[498] ?? DecryptString(498, 18760, 22);
	}
	public static string GetString499()
	{
		return StringTable.Cache[499] ?? DecryptString(499, 18782, 4);
	}
	/// <summary>
	/// Slot 500 spans 142 units, from 18786 to 18928. Slot 501 begins at 18928.
	/// </summary>
	public static string GetString500()
	{
		return StringTable.Cache[500] ?? DecryptString(500, 18786, 142);
	}
	public static string GetString501()
	{
		return StringTable.Cache[501] ?? DecryptString(501, 18928, 14);
	}
	public static string GetString502()
	{
		return StringTable.Cache[502] ?? DecryptString(502, 18942, 53);
	}
	public static string GetString503()
	{
		return StringTable.Cache[503] ?? DecryptString(503, 18995, 26);
	}
	public static string GetString504()
	{
		return StringTable.Cache[504] ?? DecryptString(504, 19021, 32);
	}
	public static string GetString505()
	{
		return StringTable.Cache[505] ?? DecryptString(505, 19053, 30);
	}
	public static string GetString506()
	{
		return StringTable.Cache[506] ?? DecryptString(506, 19083, 68);
	}
	public static string GetString507()
	{
		return StringTable.Cache[507] ?? DecryptString(507, 19151, 40);
	}
	public static string GetString508()
	{
		return StringTable.Cache[508] ?? DecryptString(508, 19191, 29);
	}
	/// <summary>
	/// Slot 509 covers 141 units, from 19220 to 19361. Slots 510 and 511 follow with 28 and 113
	/// units, which brings the offset to 19502.
	/// </summary>
	public static string GetString509()
	{
		return StringTable.Cache[509] ?? DecryptString(509, 19220, 141);
	}
	public static string GetString510()
	{
		return StringTable.Cache[510] ?? DecryptString(510, 19361, 28);
	}
	public static string GetString511()
	{
		return StringTable.Cache[511] ?? DecryptString(511, 19389, 113);
	}
	public static string GetString512()
	{
		return StringTable.Cache[512] ?? DecryptString(512, 19502, 42);
	}
	public static string GetString513()
	{
		return StringTable.Cache[513] ?? DecryptString(513, 19544, 11);
	}
	public static string GetString514()
	{
		return StringTable.Cache[514] ?? DecryptString(514, 19555, 32);
	}
	public static string GetString515()
	{
		return StringTable.Cache[515] ?? DecryptString(515, 19587, 13);
	}
	public static string GetString516()
	{
		return StringTable.Cache[516] ?? DecryptString(516, 19600, 28);
	}
	public static string GetString517()
	{
		return StringTable.Cache[517] ?? DecryptString(517, 19628, 25);
	}
	public static string GetString518()
	{
		return StringTable.Cache[518] ?? DecryptString(518, 19653, 35);
	}
	public static string GetString519()
	{
		return StringTable.Cache[519] ?? DecryptString(519, 19688, 17);
	}
	public static string GetString520()
	{
		return StringTable.Cache[520] ?? DecryptString(520, 19705, 61);
	}
	/// <summary>
	/// Slot 521 has length 115, from 19766 to 19881. Slot 522 adds 83 units to reach 19964.
	/// </summary>
	public static string GetString521()
	{
		return StringTable.Cache[521] ?? DecryptString(521, 19766, 115);
	}
	public static string GetString522()
	{
		return StringTable.Cache[522] ?? DecryptString(522, 19881, 83);
	}
	public static string GetString523()
	{
		return StringTable.Cache[523] ?? DecryptString(523, 19964, 61);
	}
	public static string GetString524()
	{
		return StringTable.Cache[524] ?? DecryptString(524, 20025, 55);
	}
	public static string GetString525()
	{
		return StringTable.Cache[525] ?? DecryptString(525, 20080, 16);
	}
	public static string GetString526()
	{
		return StringTable.Cache[526] ?? DecryptString(526, 20096, 17);
	}
	public static string GetString527()
	{
		return StringTable.Cache[527] ?? DecryptString(527, 20113, 23);
	}
	/// <summary>
	/// Slots 528 to 532 are all short, with lengths 6, 5, 4, 8 and 5. They chain from 20136 through
	/// 20142, 20147, 20151 and 20159 to 20164.
	/// </summary>
	public static string GetString528()
	{
		return StringTable.Cache[528] ?? DecryptString(528, 20136, 6);
	}
	public static string GetString529()
	{
		return StringTable.Cache[529] ?? DecryptString(529, 20142, 5);
	}
	public static string GetString530()
	{
		return StringTable.Cache[530] ?? DecryptString(530, 20147, 4);
	}
	public static string GetString531()
	{
		return StringTable.Cache[531] ?? DecryptString(531, 20151, 8);
	}
	public static string GetString532()
	{
		return StringTable.Cache[532] ?? DecryptString(532, 20159, 5);
	}
	public static string GetString533()
	{
		return StringTable.Cache[533] ?? DecryptString(533, 20164, 70);
	}
	public static string GetString534()
	{
		return StringTable.Cache[534] ?? DecryptString(534, 20234, 42);
	}
	public static string GetString535()
	{
		return StringTable.Cache[535] ?? DecryptString(535, 20276, 28);
	}
	public static string GetString536()
	{
		return StringTable.Cache[536] ?? DecryptString(536, 20304, 5);
	}
	public static string GetString537()
	{
		return StringTable.Cache[537] ?? DecryptString(537, 20309, 21);
	}
	public static string GetString538()
	{
		return StringTable.Cache[538] ?? DecryptString(538, 20330, 5);
	}
	public static string GetString539()
	{
		return StringTable.Cache[539] ?? DecryptString(539, 20335, 26);
	}
	public static string GetString540()
	{
		return StringTable.Cache[540] ?? DecryptString(540, 20361, 33);
	}
	/// <summary>
	/// Slots 541 to 544 each have length 7, starting at 20394, 20401, 20408 and 20415. Slot 545
	/// starts at 20422 with 3 units.
	/// </summary>
	public static string GetString541()
	{
		return StringTable.Cache[541] ?? DecryptString(541, 20394, 7);
	}
	public static string GetString542()
	{
		return StringTable.Cache[542] ?? DecryptString(542, 20401, 7);
	}
	public static string GetString543()
	{
		return StringTable.Cache[543] ?? DecryptString(543, 20408, 7);
	}
	public static string GetString544()
	{
		return StringTable.Cache[544] ?? DecryptString(544, 20415, 7);
	}
	public static string GetString545()
	{
		return StringTable.Cache[545] ?? DecryptString(545, 20422, 3);
	}
	public static string GetString546()
	{
		return StringTable.Cache[546] ?? DecryptString(546, 20425, 48);
	}
	/// <summary>
	/// Slots 547 and 548 each have length 7, at 20473 and 20480. Slots 549 and 550 each have length
	/// 11, at 20487 and 20498.
	/// </summary>
	public static string GetString547()
	{
		return StringTable.Cache[547] ?? DecryptString(547, 20473, 7);
	}
	public static string GetString548()
	{
		return StringTable.Cache[548] ?? DecryptString(548, 20480, 7);
	}
	public static string GetString549()
	{
		return StringTable.Cache[549] ?? DecryptString(549, 20487, 11);
	}
	public static string GetString550()
	{
		return StringTable.Cache[550] ?? DecryptString(550, 20498, 11);
	}
	public static string GetString551()
	{
		return StringTable.Cache[551] ?? DecryptString(551, 20509, 7);
	}
	public static string GetString552()
	{
		return StringTable.Cache[552] ?? DecryptString(552, 20516, 6);
	}
	/// <summary>
	/// Slots 553 and 554 each have length 5, at 20522 and 20527. Slot 555 starts at 20532.
	/// </summary>
	public static string GetString553()
	{
		return StringTable.Cache[553] ?? DecryptString(553, 20522, 5);
	}
	public static string GetString554()
	{
		return StringTable.Cache[554] ?? DecryptString(554, 20527, 5);
	}
	public static string GetString555()
	{
		return StringTable.Cache[555] ?? DecryptString(555, 20532, 10);
	}
	public static string GetString556()
	{
		return StringTable.Cache[556] ?? DecryptString(556, 20542, 47);
	}
	public static string GetString557()
	{
		return StringTable.Cache[557] ?? DecryptString(557, 20589, 63);
	}
	public static string GetString558()
	{
		return StringTable.Cache[558] ?? DecryptString(558, 20652, 75);
	}
	public static string GetString559()
	{
		return StringTable.Cache[559] ?? DecryptString(559, 20727, 26);
	}
	public static string GetString560()
	{
		return StringTable.Cache[560] ?? DecryptString(560, 20753, 38);
	}
	public static string GetString561()
	{
		return StringTable.Cache[561] ?? DecryptString(561, 20791, 21);
	}
	public static string GetString562()
	{
		return StringTable.Cache[562] ?? DecryptString(562, 20812, 29);
	}
	public static string GetString563()
	{
		return StringTable.Cache[563] ?? DecryptString(563, 20841, 8);
	}
	public static string GetString564()
	{
		return StringTable.Cache[564] ?? DecryptString(564, 20849, 68);
	}
	public static string GetString565()
	{
		return StringTable.Cache[565] ?? DecryptString(565, 20917, 15);
	}
	public static string GetString566()
	{
		return StringTable.Cache[566] ?? DecryptString(566, 20932, 23);
	}
	public static string GetString567()
	{
		return StringTable.Cache[567] ?? DecryptString(567, 20955, 48);
	}
	/// <summary>
	/// Slot 568 covers 95 units, from 21003 to 21098. Slot 569 begins at 21098 with 6 units.
	/// </summary>
	public static string GetString568()
	{
		return StringTable.Cache[568] ?? DecryptString(568, 21003, 95);
	}
	public static string GetString569()
	{
		return StringTable.Cache[569] ?? DecryptString(569, 21098, 6);
	}
	public static string GetString570()
	{
		return StringTable.Cache[570] ?? DecryptString(570, 21104, 13);
	}
	public static string GetString571()
	{
		return StringTable.Cache[571] ?? DecryptString(571, 21117, 5);
	}
	/// <summary>
	/// Slot 572 has length 1, at offset 21122. Slot 573 therefore begins at 21123.
	/// </summary>
	public static string GetString572()
	{
		return StringTable.Cache[572] ?? DecryptString(572, 21122, 1);
	}
	public static string GetString573()
	{
		return StringTable.Cache[573] ?? DecryptString(573, 21123, 30);
	}
	public static string GetString574()
	{
		return StringTable.Cache[574] ?? DecryptString(574, 21153, 14);
	}
	public static string GetString575()
	{
		return StringTable.Cache[575] ?? DecryptString(575, 21167, 12);
	}
	public static string GetString576()
	{
		return StringTable.Cache[576] ?? DecryptString(576, 21179, 29);
	}
	public static string GetString577()
	{
		return StringTable.Cache[577] ?? DecryptString(577, 21208, 37);
	}
	public static string GetString578()
	{
		return StringTable.Cache[578] ?? DecryptString(578, 21245, 14);
	}
	public static string GetString579()
	{
		return StringTable.Cache[579] ?? DecryptString(579, 21259, 22);
	}
	public static string GetString580()
	{
		return StringTable.Cache[580] ?? DecryptString(580, 21281, 24);
	}
	public static string GetString581()
	{
		return StringTable.Cache[581] ?? DecryptString(581, 21305, 71);
	}
	public static string GetString582()
	{
		return StringTable.Cache[582] ?? DecryptString(582, 21376, 5);
	}
	public static string GetString583()
	{
		return StringTable.Cache[583] ?? DecryptString(583, 21381, 10);
	}
	/// <summary>
	/// Slots 584 and 585 are 3 units each, at 21391 and 21394. Slot 586 is a single unit at 21397.
	/// </summary>
	public static string GetString584()
	{
		return StringTable.Cache[584] ?? DecryptString(584, 21391, 3);
	}
	public static string GetString585()
	{
		return StringTable.Cache[585] ?? DecryptString(585, 21394, 3);
	}
	public static string GetString586()
	{
		return StringTable.Cache[586] ?? DecryptString(586, 21397, 1);
	}
	/// <summary>
	/// Slots 587 to 590 are 4 units each, at 21398, 21402, 21406 and 21410. Slot 591 starts at
	/// 21414.
	/// </summary>
	public static string GetString587()
	{
		return StringTable.Cache[587] ?? DecryptString(587, 21398, 4);
	}
	public static string GetString588()
	{
		return StringTable.Cache[588] ?? DecryptString(588, 21402, 4);
	}
	public static string GetString589()
	{
		return StringTable.Cache[589] ?? DecryptString(589, 21406, 4);
	}
	public static string GetString590()
	{
		return StringTable.Cache[590] ?? DecryptString(590, 21410, 4);
	}
	public static string GetString591()
	{
		return StringTable.Cache[591] ?? DecryptString(591, 21414, 5);
	}
	public static string GetString592()
	{
		return StringTable.Cache[592] ?? DecryptString(592, 21419, 63);
	}
	public static string GetString593()
	{
		return StringTable.Cache[593] ?? DecryptString(593, 21482, 13);
	}
	public static string GetString594()
	{
		return StringTable.Cache[594] ?? DecryptString(594, 21495, 84);
	}
	/// <summary>
	/// Slot 595 covers 106 units, from 21579 to 21685, the same length as slot 452.
	/// </summary>
	public static string GetString595()
	{
		return StringTable.Cache[595] ?? DecryptString(595, 21579, 106);
	}
	public static string GetString596()
	{
		return StringTable.Cache[596] ?? DecryptString(596, 21685, 24);
	}
	public static string GetString597()
	{
		return StringTable.Cache[597] ?? DecryptString(597, 21709, 14);
	}
	/// <summary>
	/// Slots 598 and 599 are 10 units each, at 21723 and 21733. Slot 600 starts at 21743.
	/// </summary>
	public static string GetString598()
	{
		return StringTable.Cache[598] ?? DecryptString(598, 21723, 10);
	}
	public static string GetString599()
	{
		return StringTable.Cache[599] ?? DecryptString(599, 21733, 10);
	}
	public static string GetString600()
	{
		return StringTable.Cache[600] ?? DecryptString(600, 21743, 6);
	}
	public static string GetString601()
	{
		return StringTable.Cache[601] ?? DecryptString(601, 21749, 4);
	}
	public static string GetString602()
	{
		return StringTable.Cache[602] ?? DecryptString(602, 21753, 6);
	}
	/// <summary>
	/// Slots 603 and 604 are 10 units each, at 21759 and 21769. Slot 605 begins at 21779.
	/// </summary>
	public static string GetString603()
	{
		return StringTable.Cache[603] ?? DecryptString(603, 21759, 10);
	}
	public static string GetString604()
	{
		return StringTable.Cache[604] ?? DecryptString(604, 21769, 10);
	}
	public static string GetString605()
	{
		return StringTable.Cache[605] ?? DecryptString(605, 21779, 21);
	}
	public static string GetString606()
	{
		return StringTable.Cache[606] ?? DecryptString(606, 21800, 19);
	}
	public static string GetString607()
	{
		return StringTable.Cache[607] ?? DecryptString(607, 21819, 12);
	}
	public static string GetString608()
	{
		return StringTable.Cache[608] ?? DecryptString(608, 21831, 4);
	}
	public static string GetString609()
	{
		return StringTable.Cache[609] ?? DecryptString(609, 21835, 5);
	}
	public static string GetString610()
	{
		return StringTable.Cache[610] ?? DecryptString(610, 21840, 8);
	}
	/// <summary>
	/// Slots 610 and 611 are both 8 units, at 21840 and 21848. Slot 612 begins at 21856.
	/// </summary>
	public static string GetString611()
	{
		return StringTable.Cache[611] ?? DecryptString(611, 21848, 8);
	}
	public static string GetString612()
	{
		return StringTable.Cache[612] ?? DecryptString(612, 21856, 11);
	}
	public static string GetString613()
	{
		return StringTable.Cache[613] ?? DecryptString(613, 21867, 9);
	}
	public static string GetString614()
	{
		return StringTable.Cache[614] ?? DecryptString(614, 21876, 10);
	}
	public static string GetString615()
	{
		return StringTable.Cache[615] ?? DecryptString(615, 21886, 10);
	}
	public static string GetString616()
	{
		return StringTable.Cache[616] ?? DecryptString(616, 21896, 25);
	}
	public static string GetString617()
	{
		return StringTable.Cache[617] ?? DecryptString(617, 21921, 8);
	}
	public static string GetString618()
	{
		return StringTable.Cache[618] ?? DecryptString(618, 21929, 9);
	}
	public static string GetString619()
	{
		return StringTable.Cache[619] ?? DecryptString(619, 21938, 13);
	}
	public static string GetString620()
	{
		return StringTable.Cache[620] ?? DecryptString(620, 21951, 7);
	}
	public static string GetString621()
	{
		return StringTable.Cache[621] ?? DecryptString(621, 21958, 3);
	}
	public static string GetString622()
	{
		return StringTable.Cache[622] ?? DecryptString(622, 21961, 11);
	}
	public static string GetString623()
	{
		return StringTable.Cache[623] ?? DecryptString(623, 21972, 12);
	}
	/// <summary>
	/// Slots 623 and 624 are both 12 units, at 21972 and 21984. Slot 625 starts at 21996.
	/// </summary>
	public static string GetString624()
	{
		return StringTable.Cache[624] ?? DecryptString(624, 21984, 12);
	}
	public static string GetString625()
	{
		return StringTable.Cache[625] ?? DecryptString(625, 21996, 16);
	}
	public static string GetString626()
	{
		return StringTable.Cache[626] ?? DecryptString(626, 22012, 20);
	}
	public static string GetString627()
	{
		return StringTable.Cache[627] ?? DecryptString(627, 22032, 11);
	}
	public static string GetString628()
	{
		return StringTable.Cache[628] ?? DecryptString(628, 22043, 7);
	}
	public static string GetString629()
	{
		return StringTable.Cache[629] ?? DecryptString(629, 22050, 20);
	}
	/// <summary>
	/// Slots 629 and 630 are both 20 units, at 22050 and 22070. Slot 631 starts at 22090.
	/// </summary>
	public static string GetString630()
	{
		return StringTable.Cache[630] ?? DecryptString(630, 22070, 20);
	}
	public static string GetString631()
	{
		return StringTable.Cache[631] ?? DecryptString(631, 22090, 36);
	}
	public static string GetString632()
	{
		return StringTable.Cache[632] ?? DecryptString(632, 22126, 40);
	}
	public static string GetString633()
	{
		return StringTable.Cache[633] ?? DecryptString(633, 22166, 38);
	}
	public static string GetString634()
	{
		return StringTable.Cache[634] ?? DecryptString(634, 22204, 22);
	}
	public static string GetString635()
	{
		return StringTable.Cache[635] ?? DecryptString(635, 22226, 38);
	}
	public static string GetString636()
	{
		return StringTable.Cache[636] ?? DecryptString(636, 22264, 8);
	}
	public static string GetString637()
	{
		return StringTable.Cache[637] ?? DecryptString(637, 22272, 39);
	}
	public static string GetString638()
	{
		return StringTable.Cache[638] ?? DecryptString(638, 22311, 28);
	}
	public static string GetString639()
	{
		return StringTable.Cache[639] ?? DecryptString(639, 22339, 15);
	}
	public static string GetString640()
	{
		return StringTable.Cache[640] ?? DecryptString(640, 22354, 8);
	}
	public static string GetString641()
	{
		return StringTable.Cache[641] ?? DecryptString(641, 22362, 15);
	}
	public static string GetString642()
	{
		return StringTable.Cache[642] ?? DecryptString(642, 22377, 25);
	}
	public static string GetString643()
	{
		return StringTable.Cache[643] ?? DecryptString(643, 22402, 17);
	}
	public static string GetString644()
	{
		return StringTable.Cache[644] ?? DecryptString(644, 22419, 15);
	}
	public static string GetString645()
	{
		return StringTable.Cache[645] ?? DecryptString(645, 22434, 16);
	}
	public static string GetString646()
	{
		return StringTable.Cache[646] ?? DecryptString(646, 22450, 25);
	}
	public static string GetString647()
	{
		return StringTable.Cache[647] ?? DecryptString(647, 22475, 6);
	}
	public static string GetString648()
	{
		return StringTable.Cache[648] ?? DecryptString(648, 22481, 12);
	}
	public static string GetString649()
	{
		return StringTable.Cache[649] ?? DecryptString(649, 22493, 24);
	}
	/// <summary>
	/// Slots 649 and 650 both have length 24, at 22493 and 22517. Slot 651 begins at 22541.
	/// </summary>
	public static string GetString650()
	{
		return StringTable.Cache[650] ?? DecryptString(650, 22517, 24);
	}
	public static string GetString651()
	{
		return StringTable.Cache[651] ?? DecryptString(651, 22541, 12);
	}
	public static string GetString652()
	{
		return StringTable.Cache[652] ?? DecryptString(652, 22553, 25);
	}
	/// <summary>
	/// Slots 652 and 653 both have length 25, at 22553 and 22578. Slot 654 begins at 22603.
	/// </summary>
	public static string GetString653()
	{
		return StringTable.Cache[653] ?? DecryptString(653, 22578, 25);
	}
	public static string GetString654()
	{
		return StringTable.Cache[654] ?? DecryptString(654, 22603, 10);
	}
	public static string GetString655()
	{
		return StringTable.Cache[655] ?? DecryptString(655, 22613, 7);
	}
	public static string GetString656()
	{
		return StringTable.Cache[656] ?? DecryptString(656, 22620, 10);
	}
	/// <summary>
	/// Slots 656 and 657 both have length 10, at 22620 and 22630. Slot 658 begins at 22640.
	/// </summary>
	public static string GetString657()
	{
		return StringTable.Cache[657] ?? DecryptString(657, 22630, 10);
	}
	public static string GetString658()
	{
		return StringTable.Cache[658] ?? DecryptString(658, 22640, 8);
	}
	public static string GetString659()
	{
		return StringTable.Cache[659] ?? DecryptString(659, 22648, 41);
	}
	public static string GetString660()
	{
		return StringTable.Cache[660] ?? DecryptString(660, 22689, 4);
	}
	public static string GetString661()
	{
		return StringTable.Cache[661] ?? DecryptString(661, 22693, 49);
	}
	public static string GetString662()
	{
		return StringTable.Cache[662] ?? DecryptString(662, 22742, 32);
	}
	public static string GetString663()
	{
		return StringTable.Cache[663] ?? DecryptString(663, 22774, 11);
	}
	public static string GetString664()
	{
		return StringTable.Cache[664] ?? DecryptString(664, 22785, 32);
	}
	public static string GetString665()
	{
		return StringTable.Cache[665] ?? DecryptString(665, 22817, 22);
	}
	public static string GetString666()
	{
		return StringTable.Cache[666] ?? DecryptString(666, 22839, 20);
	}
	public static string GetString667()
	{
		return StringTable.Cache[667] ?? DecryptString(667, 22859, 32);
	}
	public static string GetString668()
	{
		return StringTable.Cache[668] ?? DecryptString(668, 22891, 16);
	}
	public static string GetString669()
	{
		return StringTable.Cache[669] ?? DecryptString(669, 22907, 14);
	}
	/// <summary>
	/// Slots 669 and 670 are 14 units each, at 22907 and 22921. Slot 671 takes 27 units from 22935.
	/// </summary>
	public static string GetString670()
	{
		return StringTable.Cache[670] ?? DecryptString(670, 22921, 14);
	}
	public static string GetString671()
	{
		return StringTable.Cache[671] ?? DecryptString(671, 22935, 27);
	}
	public static string GetString672()
	{
		return StringTable.Cache[672] ?? DecryptString(672, 22962, 3);
	}
	/// <summary>
	/// Slots 673 to 679 each have length 5, stepping from 22965 by 5 to 22995. Slot 680 starts at
	/// 23000.
	/// </summary>
	public static string GetString673()
	{
		return StringTable.Cache[673] ?? DecryptString(673, 22965, 5);
	}
	public static string GetString674()
	{
		return StringTable.Cache[674] ?? DecryptString(674, 22970, 5);
	}
	public static string GetString675()
	{
		return StringTable.Cache[675] ?? DecryptString(675, 22975, 5);
	}
	public static string GetString676()
	{
		return StringTable.Cache[676] ?? DecryptString(676, 22980, 5);
	}
	public static string GetString677()
	{
		return StringTable.Cache[677] ?? DecryptString(677, 22985, 5);
	}
	public static string GetString678()
	{
		return StringTable.Cache[678] ?? DecryptString(678, 22990, 5);
	}
	public static string GetString679()
	{
		return StringTable.Cache[679] ?? DecryptString(679, 22995, 5);
	}
	/// <summary>
	/// Slots 680 to 683 each have length 4, at 23000, 23004, 23008 and 23012. Slot 684 begins at
	/// 23016.
	/// </summary>
	public static string GetString680()
	{
		return StringTable.Cache[680] ?? DecryptString(680, 23000, 4);
	}
	public static string GetString681()
	{
		return StringTable.Cache[681] ?? DecryptString(681, 23004, 4);
	}
	public static string GetString682()
	{
		return StringTable.Cache[682] ?? DecryptString(682, 23008, 4);
	}
	public static string GetString683()
	{
		return StringTable.Cache[683] ?? DecryptString(683, 23012, 4);
	}
	/// <summary>
	/// Slots 684 to 690 each have length 3, stepping from 23016 by 3 to 23034. Slot 691 starts at
	/// 23037.
	/// </summary>
	public static string GetString684()
	{
		return StringTable.Cache[684] ?? DecryptString(684, 23016, 3);
	}
	public static string GetString685()
	{
		return StringTable.Cache[685] ?? DecryptString(685, 23019, 3);
	}
	public static string GetString686()
	{
		return StringTable.Cache[686] ?? DecryptString(686, 23022, 3);
	}
	public static string GetString687()
	{
		return StringTable.Cache[687] ?? DecryptString(687, 23025, 3);
	}
	public static string GetString688()
	{
		return StringTable.Cache[688] ?? DecryptString(688, 23028, 3);
	}
	public static string GetString689()
	{
		return StringTable.Cache[689] ?? DecryptString(689, 23031, 3);
	}
	public static string GetString690()
	{
		return StringTable.Cache[690] ?? DecryptString(690, 23034, 3);
	}
	/// <summary>
	/// Slots 691 and 692 are 7 units each, at 23037 and 23044. Slots 693 and 694 are 6 units each,
	/// at 23051 and 23057.
	/// </summary>
	public static string GetString691()
	{
		return StringTable.Cache[691] ?? DecryptString(691, 23037, 7);
	}
	public static string GetString692()
	{
		return StringTable.Cache[692] ?? DecryptString(692, 23044, 7);
	}
	public static string GetString693()
	{
		return StringTable.Cache[693] ?? DecryptString(693, 23051, 6);
	}
	public static string GetString694()
	{
		return StringTable.Cache[694] ?? DecryptString(694, 23057, 6);
	}
	/// <summary>
	/// Slot 695 has length 2, from 23063 to 23065. Slot 696 then takes 4 units, up to 23069.
	/// </summary>
	public static string GetString695()
	{
		return StringTable.Cache[695] ?? DecryptString(695, 23063, 2);
	}
	public static string GetString696()
	{
		return StringTable.Cache[696] ?? DecryptString(696, 23065, 4);
	}
	public static string GetString697()
	{
		return StringTable.Cache[697] ?? DecryptString(697, 23069, 16);
	}
	public static string GetString698()
	{
		return StringTable.Cache[698] ?? DecryptString(698, 23085, 37);
	}
	public static string GetString699()
	{
		return StringTable.Cache[699] ?? DecryptString(699, 23122, 29);
	}
	public static string GetString700()
	{
		return StringTable.Cache[700] ?? DecryptString(700, 23151, 51);
	}
	public static string GetString701()
	{
		return StringTable.Cache[701] ?? DecryptString(701, 23202, 17);
	}
	public static string GetString702()
	{
		return StringTable.Cache[702] ?? DecryptString(702, 23219, 29);
	}
	public static string GetString703()
	{
		return StringTable.Cache[703] ?? DecryptString(703, 23248, 16);
	}
	public static string GetString704()
	{
		return StringTable.Cache[704] ?? DecryptString(704, 23264, 29);
	}
	public static string GetString705()
	{
		return StringTable.Cache[705] ?? DecryptString(705, 23293, 15);
	}
	public static string GetString706()
	{
		return StringTable.Cache[706] ?? DecryptString(706, 23308, 35);
	}
	public static string GetString707()
	{
		return StringTable.Cache[707] ?? DecryptString(707, 23343, 16);
	}
	public static string GetString708()
	{
		return StringTable.Cache[708] ?? DecryptString(708, 23359, 21);
	}
	public static string GetString709()
	{
		return StringTable.Cache[709] ?? DecryptString(709, 23380, 16);
	}
	public static string GetString710()
	{
		return StringTable.Cache[710] ?? DecryptString(710, 23396, 23);
	}
	public static string GetString711()
	{
		return StringTable.Cache[711] ?? DecryptString(711, 23419, 16);
	}
	public static string GetString712()
	{
		return StringTable.Cache[712] ?? DecryptString(712, 23435, 8);
	}
	public static string GetString713()
	{
		return StringTable.Cache[713] ?? DecryptString(713, 23443, 26);
	}
	public static string GetString714()
	{
		return StringTable.Cache[714] ?? DecryptString(714, 23469, 44);
	}
	public static string GetString715()
	{
		return StringTable.Cache[715] ?? DecryptString(715, 23513, 27);
	}
	public static string GetString716()
	{
		return StringTable.Cache[716] ?? DecryptString(716, 23540, 31);
	}
	/// <summary>
	/// Slots 716 and 717 are both 31 units, at 23540 and 23571. Slot 718 starts at 23602.
	/// </summary>
	public static string GetString717()
	{
		return StringTable.Cache[717] ?? DecryptString(717, 23571, 31);
	}
	public static string GetString718()
	{
		return StringTable.Cache[718] ?? DecryptString(718, 23602, 36);
	}
	public static string GetString719()
	{
		return StringTable.Cache[719] ?? DecryptString(719, 23638, 28);
	}
	public static string GetString720()
	{
		return StringTable.Cache[720] ?? DecryptString(720, 23666, 38);
	}
	public static string GetString721()
	{
		return StringTable.Cache[721] ?? DecryptString(721, 23704, 33);
	}
	public static string GetString722()
	{
		return StringTable.Cache[722] ?? DecryptString(722, 23737, 46);
	}
	public static string GetString723()
	{
		return StringTable.Cache[723] ?? DecryptString(723, 23783, 17);
	}
	public static string GetString724()
	{
		return StringTable.Cache[724] ?? DecryptString(724, 23800, 23);
	}
	public static string GetString725()
	{
		return StringTable.Cache[725] ?? DecryptString(725, 23823, 17);
	}
	public static string GetString726()
	{
		return StringTable.Cache[726] ?? DecryptString(726, 23840, 21);
	}
	public static string GetString727()
	{
		return StringTable.Cache[727] ?? DecryptString(727, 23861, 16);
	}
	public static string GetString728()
	{
		return StringTable.Cache[728] ?? DecryptString(728, 23877, 51);
	}
	public static string GetString729()
	{
		return StringTable.Cache[729] ?? DecryptString(729, 23928, 15);
	}
	public static string GetString730()
	{
		return StringTable.Cache[730] ?? DecryptString(730, 23943, 19);
	}
	public static string GetString731()
	{
		return StringTable.Cache[731] ?? DecryptString(731, 23962, 46);
	}
	public static string GetString732()
	{
		return StringTable.Cache[732] ?? DecryptString(732, 24008, 12);
	}
	public static string GetString733()
	{
		return StringTable.Cache[733] ?? DecryptString(733, 24020, 26);
	}
	public static string GetString734()
	{
		return StringTable.Cache[734] ?? DecryptString(734, 24046, 38);
	}
	public static string GetString735()
	{
		return StringTable.Cache[735] ?? DecryptString(735, 24084, 44);
	}
	public static string GetString736()
	{
		return StringTable.Cache[736] ?? DecryptString(736, 24128, 52);
	}
	public static string GetString737()
	{
		return StringTable.Cache[737] ?? DecryptString(737, 24180, 37);
	}
	public static string GetString738()
	{
		return StringTable.Cache[738] ?? DecryptString(738, 24217, 49);
	}
	public static string GetString739()
	{
		return StringTable.Cache[739] ?? DecryptString(739, 24266, 19);
	}
	public static string GetString740()
	{
		return StringTable.Cache[740] ?? DecryptString(740, 24285, 27);
	}
	public static string GetString741()
	{
		return StringTable.Cache[741] ?? DecryptString(741, 24312, 29);
	}
	/// <summary>
	/// Slot 742 covers 78 units, from 24341 to 24419. Slot 743 picks up at 24419.
	/// </summary>
	public static string GetString742()
	{
		return StringTable.Cache[742] ?? DecryptString(742, 24341, 78);
	}
	public static string GetString743()
	{
		return StringTable.Cache[743] ?? DecryptString(743, 24419, 20);
	}
	public static string GetString744()
	{
		return StringTable.Cache[744] ?? DecryptString(744, 24439, 34);
	}
	public static string GetString745()
	{
		return StringTable.Cache[745] ?? DecryptString(745, 24473, 46);
	}
	/// <summary>
	/// Slot 746 has length 2, from 24519 to 24521. Slot 747 then adds 15 units, to 24536.
	/// </summary>
	public static string GetString746()
	{
		return StringTable.Cache[746] ?? DecryptString(746, 24519, 2);
	}
	public static string GetString747()
	{
		return StringTable.Cache[747] ?? DecryptString(747, 24521, 15);
	}
	/// <summary>
	/// Slot 748 is the last accessor in this part of the class. It starts at 24536 with length 12
	/// and ends at 24548, which closes a range of 9637 units that began at 14911. An entry added
	/// after this one would start at 24548.
	/// </summary>
	public static string GetString748()
	{
		// No lock surrounds the Cache check and the DecryptString call. Two threads that both find
		// Cache[748] null can each reach DecryptString with the same arguments.
		return StringTable.Cache[748] ?? DecryptString(748, 24536, 12);
	}
}
}
