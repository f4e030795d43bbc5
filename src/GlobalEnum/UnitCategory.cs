namespace GlobalEnum
{
	// UnitInfoController checks a unit's UnitData.Type, a UnitType, against this category.
	public static class UnitCategory
	{
		public const UnitType Material = UnitType.MATERIAL;
	}
}
