namespace MemPro
{
	/// <summary>
	/// How memory figures are shown. CycleToNextUnit relies on the values running 0 to 3.
	/// </summary>
	enum Units
	{
		Bytes,
		K,
		MB,
		GB
	}
}
