/*
 * Fetches the training courses and, when the reply has no error, hands the parsed
 * TrainingCourseListResponse to TrainingCourseMaster.SetResponse.
 */
using Base.Util;

namespace Game.Core.Net
{
	public class TrainingCourseListConnection : BaseTokenConnection
	{
		public TrainingCourseListConnection()
		{
			this.url = ServerSettings.API_SERVER + "/v1/training/course_list";
		}

		public TrainingCourseListResponse GetResponse()
		{
			return this.responseObject as TrainingCourseListResponse;
		}

		protected override BaseResponse ToResponse()
		{
			return JsonUtil.ToObject<TrainingCourseListResponse>(this.response);
		}

		public override void OnResponse()
		{
			base.OnResponse();
			// This check runs after base.OnResponse, and a non-empty error returns early, so a
			// failed call never reaches TrainingCourseMaster.
			if (!string.IsNullOrEmpty(error))
			{
				return;
			}
			TrainingCourseListResponse response = GetResponse();

			TrainingCourseMaster.SetResponse(response);
		}
	}
}
