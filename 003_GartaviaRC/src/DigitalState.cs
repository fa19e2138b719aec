namespace Gartavia.RC
{
	/// <summary>
	/// Estado de un elemento del Gartavia que se enciende y se apaga.
	/// </summary>
	public enum DigitalState
	{
		Off,
		On
	}
}
