<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>TDS</title></head>
<body>
    <h2>Home</h2>
</body>
</html>
