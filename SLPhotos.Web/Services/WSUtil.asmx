<%@ WebService Language="C#" Class="SLPhotos.Web.Services.WSUtil" %>
