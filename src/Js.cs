/*
 * Evaluates a JavaScript expression through Profile.evalJavascript after Profile.prepare, then
 * stores the result in var with a Set command. Any exception during evaluation, or a failed Set,
 * leads to failure(). Its log lines are labelled "Math".
 */
using System;
using System.Xml;

namespace WelveLio{
	public class Js: Command {
		public string expression;
		public string var;

		public override string[] attributes {
			get { 
				return new string[]{"expression", "var"};
			}
		}

		public Js(){}

		public Js(string expression, string var){
			this.expression = expression;
			this.var = var;
		}

		public override bool process(){
			bool success;
			try {
				string exp = Profile.prepare(expression);

				string result = Profile.evalJavascript(exp);
				Profile.log("Math: "+var+" = ("+exp+") = "+result);
				success = new Set(var, result).process();
			}catch (Exception){
				success = false;
				Profile.log("Math Error: Invalid Expression");
			}

			if(!success){
				success = this.failure();
			}

			return success;
		}

		public override void buildFromXmlNode(XmlNode XmlNode){
			// Both var and expression are required attributes, and a missing one makes reading
			// Value throw.
			this.var = XmlNode.Attributes.GetNamedItem("var").Value;
			this.expression = XmlNode.Attributes.GetNamedItem("expression").Value;
		}
	}
}
