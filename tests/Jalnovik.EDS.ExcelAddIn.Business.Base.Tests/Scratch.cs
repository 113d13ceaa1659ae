using System; using System.Linq; using Xunit; using Xunit.Abstractions;
namespace Jalnovik.EDS.ExcelAddIn.Business.Base.Tests {
public class Scratch { ITestOutputHelper o; public Scratch(ITestOutputHelper o){this.o=o;}
 [Fact] public void S() {
  foreach (var t in new[]{"[1,5),7,NA","X","[1,9]/2,20","ALL","[1,5","[,5]","(3,$]"}) {
   try { var c = new VBClass{Name="C"}; var v = new VBVariable("Height", new NullableNumberDataType()){ }; 
     typeof(VBVariable).GetProperty("ValueRangeText").SetValue(v, t);
     v.GenInValueRangeFunction(c); o.WriteLine(t+" =>\n"+c.GenCode()); } catch(Exception e){ o.WriteLine(t+" ERR "+e.Message);} }
  o.WriteLine(string.Join("|", new ExpressionTokenizer("A + Width*2 > Max(B, 3) And C.Length = \"x\"").GetParameters()));
  o.WriteLine(string.Join("|", new ParseExpressionHelper().GetConfigParameters("[1,@CHD07.Weight+@BRD08.Weight]")));
  o.WriteLine(string.Join("|", new ParseExpressionHelper().GetAllParameters("A+B*C")));
  var fa = new FormulaSpecialAnalyze{ClassObject=new VBClass(), VariableType=new NullableNumberDataType(), ReturnType=new NullableNumberDataType()};
  o.WriteLine(fa.Parse("LISTFIND(DoorList, ITEM > 3)")); o.WriteLine(fa.Parse("CALCULATE3D(Width, PARA * 2)"));
 }}}
