/*
 * A warning contract: alerts arrive either as a NotificationObject or as a POS, time and
 * ProcessWarnings value, and active warnings are queried per POS.
 */
using System;
using System.Collections.Generic;
namespace Libs
{
	public interface IWarningManagement
	{
		void NotifyCommonAlert(NotificationObject nObj);
		void NotifyProcessedAlert(POS pos, DateTime time, ProcessWarnings wType);
        List<ProcessWarnings> GetListOfActiveWarnings(POS pos);
	}
}
