/*
 * Holds one measurement type read from JSON, together with its type details and the data used to
 * chart its history. Assigning ChartData's Data list, which Json.NET does through the attribute,
 * rebuilds DataPoints on the spot. Each comma-separated time-and-value string becomes an OxyPlot
 * DataPoint whose X is the time as a date-axis double. GraphPlotModel and TypeData start as empty
 * objects rather than null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using jalriRel.datamodel;

namespace jalriRel.Datamodel
{
	public class GaltaZoMeasurement
	{
		[JsonProperty("measurement_type_id")]
		public string TypeId {get;set;}

		[JsonProperty("measurement_type_name")]
		public string TypeName {get;set;}

		[JsonProperty("value")]
		public string Value {get;set;}

		/// <summary>
		/// Has no initializer, so it stays null until assigned.
		/// </summary>
		public GaltaZoMeasurementValue LatestValueData {get;set;}

		public ChartData GraphData { get; set;} = new ChartData();

		public PlotModel GraphPlotModel {get;set;} = new PlotModel();

		public MeasurementType TypeData {get;set;} = new MeasurementType();

		public GaltaZoMeasurement (){}

		public class MeasurementType
		{
			public string Id { get; set; }
			[JsonProperty("category")]
			public string Category { get; set; }
			[JsonProperty("intparam")]
			public string IntParam { get; set; }
			[JsonProperty("strparam")]
			public string StrParam { get; set; }
			[JsonProperty("domain_id")]
			public string DomainId { get; set; }
			[JsonProperty("types_id")]
			public string TypesId { get; set; }
			[JsonProperty("editable")]
			public string Editable { get; set; }
			[JsonProperty("active")]
			public string Active { get; set; }
			[JsonProperty("sort_order")]
			public string SortOrder { get; set; }
			[JsonProperty("scope")]
			public string Scope { get; set; }				
			[JsonProperty("type_name")]
			public string TypeName { get; set; }
			[JsonProperty("floatparam")]
			public string FloatParam { get; set; }
			[JsonProperty("parent_type_id")]
			public string ParentTypeId { get; set; }
			[JsonProperty("colour_code")]
			public string ColourCode { get; set; }
			[JsonProperty("unit_type_id")]
			public string UnitTypeId { get; set; }
			[JsonProperty("unit_name")]
			public string UnitName { get; set; }
			[JsonProperty("description_en")]
			public string DescriptionEn { get; set; }
			[JsonProperty("description_fi")]
			public string DescriptionFi { get; set; }
			[JsonProperty("description_sv")]
			public string DescriptionSv { get; set; }

			public MeasurementType(){}
		}

		public class ChartData
		{			
			List<List<String>> _data;
			/// <summary>
			/// The property is private, but the JsonProperty attribute lets Json.NET set it; its
			/// setter turns the new list into DataPoints, so deserializing and direct assignment
			/// both refresh the points.
			/// </summary>
			[JsonProperty("data")]
			List<List<String>> Data
			{
				get
				{
					return _data;
				}
				set
				{
					_data = value;

					DataPoints = GenerateDataPointsFromAVeryOddString(_data);
				}
			}

			/// <summary>
			/// Each string holds comma-separated time fields and then the value after the last
			/// comma. The time fields are rejoined into "yyyy-MM-dd HH:mm:ss" form and parsed.
			/// Points come out in input order across all inner lists.
			/// </summary>
			List<DataPoint> GenerateDataPointsFromAVeryOddString(List<List<String>> items)
			{
				List<DataPoint> ret = new List<DataPoint>();

			    foreach(List<string> moreStrings in items)
			    {
			    	foreach(string s in moreStrings)
			    	{
			    		int counter = 0;

					    List<string> timeParts = new List<string> {""};

					    // A string with no comma makes LastIndexOf return -1, and this Substring
					    // then throws outside the try, ending the whole conversion.
					    string timeText = s.Substring(0, s.LastIndexOf(","));

					    

					    // Splits the time text at every comma; two adjacent commas leave an empty
					    // field in the list.
					    for(int i = 0; i < timeText.Length; i++)
					    {
					        if(timeText[i] == ',')
					        {
					            timeParts.Add("");
					            counter += 1;
					        }
					        else
					        {
					            timeParts[counter] += timeText[i];
					        }
					    }

					    ChartDataObject dataObj = new ChartDataObject();
						
					    counter = 0;

					    string joinedTime = "";

					    // Fields one and two get a trailing '-', field three a space, and each
					    // later field a ':', so "YYYY,MM,DD,hh,mm,ss" becomes "YYYY-MM-DD
					    // hh:mm:ss:".
					    foreach(string str in timeParts)
					    {
					    	counter += 1;

					    	// this is a fix for BST times, coming back as oddly formatted strings from our method call.
						    if(counter > 3)
						    {
						        joinedTime += str + ":"; 
						        
						    }
						    else
						    {
						        if(counter == 3)
						        {
						            joinedTime += str + " ";
						            
						        }
						        else
						        {
						            joinedTime += str + "-"; 
						            
						        }
						    }
					    }

					    // Drops the separator added after the final field.
					    string fixedString = joinedTime.Substring(0, joinedTime.Length - 1);
					    
					    // A point whose time or value fails to parse is left out.
					    try
					    {
					        // The exact format needs exactly six fields with two-digit month, day
					        // and time parts, so a string such as "YYYY,M,D,h,m,s" fails here.
					        dataObj.Time = DateTime.ParseExact(fixedString,"yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
					        dataObj.Value = Double.Parse(s.Substring(s.LastIndexOf(",") + 1), CultureInfo.InvariantCulture);
					        
					    }
					    catch(Exception e)
					    {
					        continue;
					    }

					    ret.Add(new DataPoint(DateTimeAxis.ToDouble(dataObj.Time), dataObj.Value));

					    
			    	}			        
			    }

			    return ret;
			}

			public List<DataPoint> DataPoints { get; set; } = new List<DataPoint>();

			public class ChartDataObject
			{
				public DateTime Time { get; set; }
				public double Value { get; set;	}
			}			
		}
	}
}
