<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%
    int gpiid, dept, page;
    if (!int.TryParse(Request["gpiid"], out gpiid)) gpiid = 1;
    int.TryParse(Request["dept"], out dept);
    if (!int.TryParse(Request["page"], out page)) page = 1;
    DataSet ds = new List().getList(page, gpiid, dept);
    int count = ds.Tables[1].Rows.Count;
%>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>Index</title>
<script type="text/javascript">
// Shows or hides the hidden child list beside the clicked span.
function showChilds_zfxxgk(span) {
    var list = span.parentNode.getElementsByTagName("div")[0];
    list.style.display = list.style.display == "none" ? "" : "none";
}
</script>
</head>
<body>
<%= new Channel().GetUnitChannel(Request["dept"]) %>
<%= new List().GenerationXML(ds.Tables[0]) %>
<% if (count > 0) Response.Write(new TalviNo.Database().GetTurnPageContent(15, page, count)); %>
</body>
</html>
