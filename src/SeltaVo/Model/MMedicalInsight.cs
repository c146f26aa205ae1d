/*
 * Models a medical insight record as an observable SObject. The date, summary, description and
 * other-source fields are plain auto-properties that never notify. The reference fields raise a
 * notification on every assignment, while the status notifies only when its value actually
 * changes.
 */
using System;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Model
{
	public class MMedicalInsight : SObject
	{
		public const string sObjectName = "medical_insight__v";

		/// <summary>
		/// Sets the same object name that the sObjectName constant holds.
		/// </summary>
		public MMedicalInsight()
		{
			SObjName = "medical_insight__v";
		}

		/// <summary>
		/// A non-nullable DateTime, so it defaults to DateTime.MinValue until it is set.
		/// </summary>
		public DateTime date__v { get; set; }
		public string summary__v { get; set; }
		public string description__v { get; set; }

		private string _account__v;
		public string account__v
		{
			get => _account__v;
			set
			{
				_account__v = value;
				RaisePropertyChanged("account__v");
			}
		}

		public string other_source__v { get; set; }

		private string _medical_event__v;
		public string medical_event__v
		{
			get => _medical_event__v;
			set
			{
				_medical_event__v = value;
				RaisePropertyChanged("medical_event__v");
			}
		}

		private string _entity_reference_id__v;
		public string entity_reference_id__v
		{
			get => _entity_reference_id__v;
			set
			{
				_entity_reference_id__v = value;
				RaisePropertyChanged("entity_reference_id__v");
			}
		}

		private string _interaction__v;
		public string interaction__v
		{
			get => _interaction__v;
			set
			{
				_interaction__v = value;
				RaisePropertyChanged("interaction__v");
			}
		}

		private string _status;

		public string medical_insight_status__v
		{
			get => _status;
			set
			{
				if (_status != value)
				{
					_status = value;
					RaisePropertyChanged("medical_insight_status__v");
				}
			}
		}
	}
}
