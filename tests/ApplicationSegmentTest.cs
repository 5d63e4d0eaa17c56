/*
 * Checks that Application2Segment, looked up with the shared Handle, lists an application's own
 * segment first and then each linked module's segments, module by module in link order and in each
 * module's own order.
 */
using Xunit;
using static ACM.Tests.Model;

namespace ACM.Tests
{
   public class ApplicationSegmentTest
   {
      [Fact]
      public void Application2SegmentGivesTheApplicationsOwnSegmentThenTheModules()
      {
         var application = New("torneTec_EIF_Application");
         Link("torneTec_EIF_Segment", application, Segment("FreeRAM", 0x8000, 0x1000, 0x2001));
         foreach (string name in new[] { "A", "B" })
         {
            var module = New("torneTec_EIF_SWModule");
            Link("torneTec_EIF_SWModule", application, module);
            Link("torneTec_EIF_Segment", module, Segment(name + ".text", 0x1000, 0x800), Segment(name + ".data", 0x9000, 0x100));
         }

         // Relation with no extra arguments passes the shared Handle, so the lookup goes through
         // the plug-in's registered provider unless that Handle already holds a relation under
         // this name.
         var segments = Relation("torneTec_EIF_Datahandler_ACM_Application2Segment").Children(application);

         Assert.Equal(new[] { "FreeRAM", "A.text", "A.data", "B.text", "B.data" }, Names(segments));
      }
   }
}
