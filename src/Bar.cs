namespace SequencerAndroid
{
	#region - references -
	
	using System.Collections.Generic;
	
	#endregion
	
	//  Bar contains a list of Steps and additional properties for future contemplation.
	public class Bar
	{
		#region - backing variables -

		List<Step> _steps;
		
		#endregion - backing variables -
		
		#region - constructor -

		/// <summary>
		/// A new bar holds no steps; callers fill Steps, and the setter replaces the list outright.
		/// </summary>
		public Bar()
		{
			_steps = new List<Step>();
		}
		
		#endregion - constructor -

		#region - properties -
		
		public List<Step> Steps
		{
			get { return _steps; }
			set { _steps = value; }
		}
		
		#endregion - properties -
	}
}
