<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%
    int columnId, page;
    if (!int.TryParse(Request["columnId"], out columnId)) columnId = 1;
    if (!int.TryParse(Request["page"], out page)) page = 1;
    DataSet ds = new List().getList(page, columnId, 0);
    int count = ds.Tables[1].Rows.Count;
%>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>Search</title>
<script type="text/javascript">
// Shows or hides the hidden child list beside the clicked span.
function showChilds_zfxxgk_leftBottom(span) {
    var list = span.parentNode.getElementsByTagName("div")[0];
    list.style.display = list.style.display == "none" ? "" : "none";
}
</script>
</head>
<body>
<%= new Channel().GetAllChannel() %>
<%= new List().GenerationXML(ds.Tables[0]) %>
<% if (count > 0) Response.Write(new TalviNo.Database().GetTurnPageContent(15, page, count)); %>
</body>
</html>
