<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <!-- Rapports de la compétition : par épreuve, inscrits, présents et podium -->
  <xsl:template match="/export">
    <table border="1" width="100%">
      <tr><th>Épreuve</th><th>Inscrits</th><th>Présents</th><th>1er</th><th>2e</th><th>3e</th></tr>
      <xsl:for-each select="competition/epreuves/epreuve">
        <tr>
          <td><xsl:value-of select="@nom"/></td>
          <td><xsl:value-of select="count(inscrits/judoka)"/></td>
          <td><xsl:value-of select="count(inscrits/judoka[@present = 'true'])"/></td>
          <xsl:for-each select="classement/participant[position() &lt;= 3]">
            <td><xsl:value-of select="@nom"/><xsl:text> </xsl:text><xsl:value-of select="@prenom"/></td>
          </xsl:for-each>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
