// Stand-in for the output target's COM type library (SLTOOLKITLib): the target's interfaces and
// a stand-in target whose pixel size is given when it is made.
namespace SLTOOLKITLib
{
	public struct CTargetParams
	{
		public int m_DX;
		public int m_DY;
	}

	public interface ISLTitleTarget
	{
		CTargetParams GetTargetParams();
	}

	public interface ISLResourceHolder
	{
	}

	/// <summary>
	/// Stand-in output target: it only reports the size it was made with.
	/// </summary>
	public class StandInTitleTarget : ISLTitleTarget, ISLResourceHolder
	{
		CTargetParams _params;

		public StandInTitleTarget(int dx, int dy)
		{
			_params.m_DX = dx;
			_params.m_DY = dy;
		}

		public CTargetParams GetTargetParams()
		{
			return _params;
		}
	}
}
