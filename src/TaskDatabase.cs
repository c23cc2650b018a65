/*
 * Holds the task entries of the game database, along with per-category tuning formulas for
 * generating orders and their rewards. CategorySettings groups the Expression formulas for one
 * QuestType, and each formula is tagged with the letter variables it may read. CurrencyReward
 * pairs an item with a formula for its price. The database adds lookups over its inherited
 * entries: a typed indexer, category filters and a search for tasks whose reward list holds a
 * given item, and all of these treat the entries as TaskData.
 */
using Mimenia.SDK.Quests;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Extends Database; the members below build on its entries list and its indexer.
/// </summary>
public class TaskDatabase : Database
{
	[System.Serializable]
	public class CategorySettings
	{
		public QuestType Category;

		[ExpressionArgument("L", 1d, "Уровень игрока")]
		[ExpressionArgument("R", 1d, "Фиксированная для данного заказа случайная величина.")]
		public Expression TaskPrice = new Expression("50 + 25*(R*3+L^1.3)");

		[ExpressionArgument("R", 1d, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("L", 1d, "Уровень игрока")]
		public Expression TaskSize = new Expression("3 + 0.5*(L^0.5)");

		[ExpressionArgument("R", 1d, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("L", 1d, "Уровень игрока")]
		public Expression TaskPositionsMax = new Expression("4");

		/// <summary>
		/// With the numbers listed on its attributes (PF=100, S=1, SF=4, P=10), the default gives
		/// 100*1/(4*10) = 2.5. This is the order's estimated value split by the space the item
		/// takes, then divided by the unit price.
		/// </summary>
		[ExpressionArgument("P", 10d, "Цена текущего товара")]
		[ExpressionArgument("l", 1d, "Уровень товара")]
		[ExpressionArgument("E", 10d, "Опыт текущего товара")]
		[ExpressionArgument("PF", 100d, "Ориентировачная стоимость всего заказа")]
		[ExpressionArgument("S", 1d, "Место, занимаемое данным товаром в заказе")]
		[ExpressionArgument("SF", 4d, "Общее количество места в заказе")]
		[ExpressionArgument("L", 1d, "Уровень игрока")]
		[ExpressionArgument("R", 1d, "Фиксированная для данного заказа случайная величина.")]
		public Expression TaskItemCount = new Expression("PF * S / (SF * P)");

		[ExpressionArgument("R", 1d, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("E", 10d, "Опыт текущего товара")]
		[ExpressionArgument("l", 1d, "Уровень товара")]
		[ExpressionArgument("S", 1d, "Место, занимаемое данным товаром в заказе")]
		[ExpressionArgument("L", 1d, "Уровень игрока")]
		[ExpressionArgument("P", 10d, "Цена текущего товара")]
		[UnityEngine.Tooltip("Расчетная цена единицы товара. Нестандартные значения могут увеличить или уменьшить количество товаров в заказе в обход оптимизации цены.")]
		public Expression TaskPositionPrice = new Expression("");

		[ExpressionArgument("A", 1d, "Количество активных запросов на данный товар")]
		[ExpressionArgument("W", 1d, "Вес товара")]
		[ExpressionArgument("l", 1d, "Уровень товара")]
		[ExpressionArgument("L", 1d, "Уровень игрока")]
		[ExpressionArgument("C", 1d, "Количество данного товара на складе")]
		[UnityEngine.Tooltip("Общая формула для расчета веса товара при выборе случаного из списка. Её задание может вызывать подтормаживания.")]
		public Expression TaskWeightFormula = new Expression("");

		/// <summary>
		/// Currency entries for this category; each one carries its own price formula and
		/// visibility.
		/// </summary>
		public List<TaskDatabase.CurrencyReward> CurrencyRewards = new List<TaskDatabase.CurrencyReward>();

		/// <summary>
		/// With R=1 the default gives 0.25 + 1*0.25 = 0.5, and with R=0 it gives 0.25.
		/// </summary>
		[ExpressionArgument("P", 65d, "Общая цена заказа.")]
		[ExpressionArgument("PF", 75d, "Расчетная цена заказа.")]
		[ExpressionArgument("R", 1d, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("L", 1d, "Уровень игрока")]
		public Expression ItemDropProbability = new Expression("0.25 + R*0.25");

		/// <summary>
		/// With R=1 the default yields 2 + 1*2 = 4, and with R=0 it yields 2.
		/// </summary>
		[ExpressionArgument("R", 1d, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("L", 1d, "Уровень игрока")]
		public Expression RewardSize = new Expression("2 + R * 2");

		[ExpressionArgument("R", 1d, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("L", 1d, "Уровень игрока")]
		public Expression RewardPositionsMax = new Expression("1");

		[ExpressionArgument("L", 1d, "Уровень игрока")]
		[ExpressionArgument("l", 1d, "Уровень товара")]
		[ExpressionArgument("P", 10d, "Цена текущего товара")]
		[ExpressionArgument("PF", 100d, "Ориентировачная стоимость всего заказа")]
		[ExpressionArgument("S", 1d, "Место, занимаемое данным товаром в заказе")]
		[ExpressionArgument("SF", 4d, "Общее количество места в заказе")]
		[ExpressionArgument("R", 1d, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("E", 10d, "Опыт текущего товара")]
		public Expression RewardItemCount = new Expression("1");

		[ExpressionArgument("P", 10d, "Цена текущего товара")]
		[ExpressionArgument("E", 10d, "Опыт текущего товара")]
		[ExpressionArgument("l", 1d, "Уровень товара")]
		[ExpressionArgument("R", 1d, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("L", 1d, "Уровень игрока")]
		[UnityEngine.Tooltip("Расчетная цена единицы товара. Нестандартные значения могут увеличить или уменьшить количество товаров в заказе в обход оптимизации цены.")]
		[ExpressionArgument("S", 1d, "Место, занимаемое данным товаром в заказе")]
		public Expression RewardPositionPrice = new Expression("");

		[ExpressionArgument("W", 1d, "Вес товара")]
		[ExpressionArgument("L", 1d, "Уровень игрока")]
		[ExpressionArgument("C", 1d, "Количество данного товара на складе")]
		[UnityEngine.Tooltip("Общая формула для расчета веса товара при выборе случаного из списка. Её задание может вызывать подтормаживания.")]
		[ExpressionArgument("A", 1d, "Количество активных запросов на данный товар")]
		[ExpressionArgument("l", 1d, "Уровень товара")]
		public Expression RewardWeightFormula = new Expression("");
	}

	[System.Serializable]
	public class CurrencyReward
	{
		public CurrencyReward()
		{
		}

		/// <summary>
		/// Builds a reward for the given item and replaces the default P * C formula with one built
		/// from the given text.
		/// </summary>
		public CurrencyReward(ItemData _item, string _expression)
		{
			Type = _item;
			PriceFormula = new Expression(_expression);
		}

		public ItemData Type;

		/// <summary>
		/// With P=10 and C=1, the numbers on its attributes, the default gives 10, and the result
		/// grows linearly with C.
		/// </summary>
		[ExpressionArgument("L", 1d, "Уровень игрока")]
		[ExpressionArgument("l", 1d, "Уровень товара")]
		[ExpressionArgument("P", 10d, "Цена текущего товара")]
		[ExpressionArgument("E", 10d, "Опыт текущего товара")]
		[ExpressionArgument("C", 1d, "Количество текущих товаров")]
		public Expression PriceFormula = new Expression("P * C");

		public QuestRewardVisibility Visibility = QuestRewardVisibility.Normal;
	}

	/// <summary>
	/// One settings block is expected per category, but nothing here stops a QuestType from
	/// appearing twice.
	/// </summary>
	public List<TaskDatabase.CategorySettings> Settings = new List<TaskDatabase.CategorySettings>();

	/// <summary>
	/// Hides the base indexer with a typed one; the as-cast yields null when the entry at that id
	/// is not a TaskData.
	/// </summary>
	new public TaskData this[int id] => base[id] as TaskData;
	/// <summary>
	/// Keeps, in entry order, the entries whose Category equals cat. It assumes every entry is a
	/// TaskData, since the as-cast would give null otherwise.
	/// </summary>
	public List<DatabaseEntry> GetByCategory(QuestType cat)=>
		entries.FindAll(e => (e as TaskData).Category == cat);
	/// <summary>
	/// Matches any of the given categories, and an empty argument list returns an empty list. A
	/// call with a single category binds to the overload above instead.
	/// </summary>
	public List<DatabaseEntry> GetByCategory(params QuestType[] cat) =>
		entries.FindAll(e => cat.Contains((e as TaskData).Category));

	/// <summary>
	/// Collects, in entry order, each task whose reward list contains the item, and returns an
	/// empty list when none match.
	/// </summary>
	public List<TaskData> GetProducers(ItemData _item)
	{
		List<TaskData> result = new List<TaskData>();

		// The foreach casts each entry to TaskData, so an entry of another type throws
		// InvalidCastException here.
		foreach (TaskData task in entries)
			if (task.RewardList.GetItems().Contains(_item))
				result.Add(task);

		return result;
	}

	/// <summary>
	/// Static shortcut that returns whatever DataManager.tasks holds.
	/// </summary>
	public static TaskDatabase instance => DataManager.tasks;

	/// <summary>
	/// Turns the byte into its QuestType name; a byte with no matching enum member comes back as
	/// its number written as text.
	/// </summary>
	public override string GetCategory(byte _index) => ((QuestType)_index).ToString();
}
