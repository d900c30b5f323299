/*
 * MonoBehaviour that, at Start, parses a chest config from a JSON text asset and rolls one chest
 * for a fixed map id, requesting weapons. OpenChest then rolls that chest's reward. It writes the
 * chest level, chest type, reward level and reward quality into the UI Text component on the Text
 * object.
 */
using UnityEngine;

using UnityEngine.UI;







using UnityEngine.SceneManagement;




namespace Rebellion

{
	public class QuestClear : MonoBehaviour

	{

		public int[] level;

		public GameObject Text;

		public TextAsset ChestData;



		protected ChestGenerator chestState;//地图的宝箱管理

		protected ChestResult chestInfo;//根据关卡难度选择的宝箱



		// Use this for initialization

		void Start ()

		{

			ChestStruct json =JsonUtility.FromJson<ChestStruct>(ChestData.text);



			// Only a complete config sets chestState and chestInfo. Otherwise both stay unset and
			// OpenChest has no chest to read.
			if (ChestGenerator.IsConfigComplete(json))

			{

				chestState = new ChestGenerator();



				chestState.Config = json;



				MapDef mapDef = new MapDef();

				mapDef.mapId = new int[] { 3, 3 };



				chestInfo = ChestGenerator.RollChest(mapDef, chestState, new ChestItemRequest[] { new ChestItemRequest { ItemKind = Item.ItemKind.Weapon, Probability = 1 } });

			}



		}



		// Update is called once per frame

		void Update ()

		{



		}



		/// <summary>
		/// Needs the chest rolled in Start. The message reaches the UI only when a reward is
		/// rolled.
		/// </summary>
		public void OpenChest()

		{

			//通过计算开出宝箱

			string message = "从：" + chestInfo.Count + "级" ;

			switch(chestInfo.ChestType)

			{

			case ChestType.wooden:

				message += "木箱";

				break;

			case ChestType.silver:

				message += "银箱";

				break;

			case ChestType.golden:

				message += "金箱";

				break;

			case ChestType.devil:

				message += "恶魔宝箱";

				break;

			// Chest types without a case add no name to the message.
			default :

				break;

			}



			message += "中\n";



			ChestReward reward = ChestGenerator.RollChestReward(chestInfo,chestState);



			if(reward != null)

			{

				switch (reward.Quality)

				{

				case ItemQuality.white:

					message = message + "获得：" + reward.Count + "级白色物品\n";

					break;

					

				case ItemQuality.green:

					message = message + "获得：" + reward.Count + "级绿色物品\n";

					break;



				case ItemQuality.blue:

					message = message + "获得：" + reward.Count + "级蓝色物品\n";

					break;



				case ItemQuality.purple:

					message = message + "获得：" + reward.Count + "级紫色物品\n";

					break;



				// Other qualities add no reward line, though the message is still shown.
				default:

					break;



				}



				Text.GetComponent<Text>().text = message;

			}



			else

			{

				message = message + "空";

			}

		}

             

    }

}
