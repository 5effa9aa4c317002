<%@ WebService Language="C#" Class="ManagementService" %>
